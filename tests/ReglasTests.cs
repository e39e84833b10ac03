using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;
using Xunit;

namespace ESniper.Tests
{
    public class ReglasTests
    {
        /// <summary>
        /// An impact grown the way FillImpact grows it: the seed, then each pixel of the block.
        /// </summary>
        private static PuntoImpacto Impacto(int ancho, int alto, int fuerza)
        {
            PuntoImpacto p = new PuntoImpacto(100, 100, fuerza, 0, 0);
            for (int y = 100; y < 100 + alto; y++)
                for (int x = 100; x < 100 + ancho; x++)
                    p.NuevoPunto(x, y, 0, fuerza, 0);
            p.TamMedio = 144;
            return p;
        }

        [Fact]
        public void ImpactGrowsFromItsPixelsAndClearsPastTheFill()
        {
            PuntoImpacto p = Impacto(12, 6, 60);
            Assert.Equal(new Rectangle(100, 100, 12, 6), p.rect);
            Assert.Equal(new PointF(105.5f, 102.5f), p.Centro);
            Assert.Equal(60f, p.BMedio);
            Assert.Equal(0.5f, p.TamRel(144));
            Assert.Equal(2.0, p.ARMAS);

            p.Clear(7, 8);
            Assert.Equal(0f, p.BMedio);
            Assert.Equal(0f, p.TamRel(144));
            Assert.Equal(new PointF(7, 8), p.Centro);
        }

        [Fact]
        public void LeafRulesJudgeTheImpactProperties()
        {
            PuntoImpacto redondo = Impacto(12, 12, 60);
            PuntoImpacto alargado = Impacto(24, 3, 30);

            ThresholdRule pequeño = new ThresholdRule(0.27, "JUECES");
            RangeCondition normal = new RangeCondition(3.5, 0.4, "JUECES");
            ThresholdCondition fuerte = new ThresholdCondition(40, "TAMAÑO");
            ThresholdCondition estirado = new ThresholdCondition(4, "ARMAS");

            pequeño.Evaluate(redondo);
            normal.Evaluate(redondo);
            fuerte.Evaluate(redondo);
            estirado.Evaluate(redondo);
            Assert.False(pequeño.Evaluate());
            Assert.True(normal.Evaluate());
            Assert.True(fuerte.Evaluate());
            Assert.False(estirado.Evaluate());

            normal.Evaluate(alargado);
            fuerte.Evaluate(alargado);
            estirado.Evaluate(alargado);
            Assert.True(normal.Evaluate());
            Assert.False(fuerte.Evaluate());
            Assert.True(estirado.Evaluate());

            // Bounds: the lower one is in the range, the upper one is not; a threshold is met at
            // its value.
            normal.Evaluate(new[] { 0.4 });
            Assert.True(normal.IsMet());
            normal.Evaluate(new[] { 3.5 });
            Assert.False(normal.IsMet());
            fuerte.Evaluate(new[] { 40.0 });
            Assert.True(fuerte.IsMet());
            pequeño.Evaluate(new[] { 0.27 });
            Assert.False(pequeño.IsMet());
        }

        [Fact]
        public void WeightedRuleLearnsFromItsChildren()
        {
            ThresholdCondition a = new ThresholdCondition(1, "TAMAÑO");
            ThresholdCondition b = new ThresholdCondition(100, "TAMAÑO");
            LinearCondition regla = new LinearCondition(new List<ImpactRule> { a, b }, 0.5);
            a.Evaluate(Impacto(4, 4, 50));
            b.Evaluate(Impacto(4, 4, 50));

            // All weights start at zero, so the rule is not met until it is taught.
            Assert.False(regla.Evaluate());
            regla.AdjustChildWeights(0.3, true);
            Assert.False(regla.Evaluate());
            regla.AdjustChildWeights(0.3, true);
            Assert.True(regla.Evaluate());
            // A right answer leaves the weights as they are.
            regla.AdjustChildWeights(0.3, true);
            Assert.True(regla.Evaluate());
            regla.AdjustChildWeights(0.3, false);
            Assert.False(regla.Evaluate());

            // The weighted sum of plain inputs.
            regla.Evaluate(new[] { 1.0, 1.0 });
            Assert.False(regla.IsMet());
            regla.AdjustWeights(0.5, true, new[] { 1.0, 0.0 });
            regla.Evaluate(new[] { 1.0, 1.0 });
            Assert.True(regla.IsMet());
        }

        [Fact]
        public void PrecisionGroupsShotsByTargetAndBoundsThem()
        {
            PointCluster grupo = new PointCluster(Disparo(3, 1, 0, 0));
            Assert.True(grupo.TryAddSample(Disparo(3, 1, 4, 0)));
            Assert.True(grupo.TryAddSample(Disparo(3, 1, 2, 1)));
            // Another shooter's shot is not in this group.
            Assert.False(grupo.TryAddSample(Disparo(4, 1, 2, 1)));
            Assert.Equal(3, grupo.PointCount());
            Assert.Equal(4.0, grupo.MaxDistance());
            Assert.Equal(0.0, grupo.MinDistance());
            // The square's side is the farthest pair; it is centred on that pair's midpoint.
            Assert.Equal(new RectangleF(0, -2, 4, 4), grupo.ComputeBounds(0));
            Assert.Equal(RectangleF.Empty, new PointCluster(Disparo(3, 1, 0, 0)).ComputeBounds(0));
        }

        private static PlayerRecord Disparo(int tirador, int diana, float x, float y)
        {
            PlayerRecord d = new PlayerRecord();
            d.Tirador(tirador);
            d.DShot(diana);
            d.Horizontal(x);
            d.Vertical(y);
            return d;
        }
    }
}
