/*
 * Lays out a grid of identical targets, three across and two down as constructed, each of radius
 * 22.75 in its own equal page cell. Encuadre caches the centers of the four corner targets as
 * framing points, and CentrosDianas maps fractions between them back to a pixel center for every
 * target. SituaNumeros records each target's center and the box of its printed number.
 * DisparoValido uses those boxes to reject shots; Puntuacion and Indicacion score a single shot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(10, "A10M")]
public sealed class MultiDianaTarget : DianaBase
{
    public MultiDianaTarget()
    {
        m_nRadio = 22.75f;
        m_nDianasAncho = 3;
        m_nDianasAlto = 2;
        m_nMinDianasX = 2;
        m_nMinDianasY = 2;
        m_nGuias = 0.2f;
        m_nCirculo = 0.15f;
        m_bGuias = false;
    }

    protected override int Codigo
    {
        get
        {
            return 10;
        }
    }

    public override E_Sniper.Utiles.ParClaveValor<Color, string> ColorCentro
    {
        get
        {
            return base.ColorCentro;
        }

        set
        {
            base.ColorCentro = value;
        }
    }

    public override float AnchoDiana
    {
        get
        {
            return base.AnchoDiana;
        }

        set
        {
            base.AnchoDiana = value;
        }
    }

    public override float RadioDiana
    {
        get
        {
            return base.RadioDiana;
        }

        set
        {
        }
    }

    public override string IndicacionEncuadre
    {
        get
        {
            var format = Strings.GridFormat();
            // These are the numbers of the corner targets counted row by row from 1; for 3 × 2 the
            // arguments are 1, 3, 4, 6.
            object[] args = { 1, m_nDianasAncho, 1 + m_nDianasAncho * (m_nDianasAlto - 1), m_nDianasAlto * m_nDianasAncho };
            return string.Format(format, args);
        }
    }

    public override int MedidaMinima
    {
        get
        {
            return 820;
        }
    }

    protected override float MaxRadio
    {
        get
        {
            return 22.75f;
        }
    }

    protected override void Encuadre()
    {
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, cellWidth, cellHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            cellWidth = (float)pageWidth / m_nDianasAncho;
            cellHeight = (float)pageHeight / m_nDianasAlto;
            // left + r is the middle of the first cell. Page width 600 and margin 10 give
            // cellWidth 200, a first center at 110 and the last column at 510.
            left = margin.Width + (cellWidth - 2f * m_nRadio) / 2f;
            top = margin.Height + (cellHeight - 2f * m_nRadio) / 2f;
            m_pEncuadre.Add(new Vector3D(left + m_nRadio, top + m_nRadio, 0d));
            m_pEncuadre.Add(new Vector3D(left + m_nRadio + (m_nDianasAncho - 1) * cellWidth, top + m_nRadio, 0d));
            m_pEncuadre.Add(new Vector3D(left + m_nRadio, top + m_nRadio + (m_nDianasAlto - 1) * cellHeight, 0d));
            m_pEncuadre.Add(new Vector3D(left + m_nRadio + (m_nDianasAncho - 1) * cellWidth, top + m_nRadio + (m_nDianasAlto - 1) * cellHeight, 0d));
        }
    }

    public override Point[] CentrosDianas(Point[] encuadre)
    {
        OrdenaEncuadre(encuadre);
        var centers = new Point[m_nDianasAncho * m_nDianasAlto];
        var corners = new Vector3D[PuntosEncuadre];
        corners[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0d);
        corners[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0d);
        corners[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0d);
        corners[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0d);
        SituaDianas(corners);
        for (var i = 0; i < m_nDianasAlto; i++)
        {
            for (var j = 0; j < m_nDianasAncho; j++)
            {
                // Fractions run from 0 to 1 between the corner centers, so at least two columns
                // and two rows are needed for nonzero divisors; with three columns, j = 1 gives
                // 0.5.
                var center = new PointF(j / (float)(m_nDianasAncho - 1), i / (float)(m_nDianasAlto - 1));
                center = Diana2Pantalla(center);
                centers[j + i * m_nDianasAncho] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
            }
        }

        return centers;
    }

    public override int Puntuacion(PointF punto, float error_medio)
    {
        var innerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) - 2.75;
        var outerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) + 2.75;
        if (innerDistance <= 0.0)
        {
            return 10;
        }

        var score = 9 - (int)Math.Round(innerDistance / 2.5, precisionp);
        var outerScore = 9 - (int)Math.Round(outerDistance / 2.5, precisionp);
        // The two quotients are 5.5 / 2.5 = 2.2 apart, so the scores differ by 2 or 3, and only a
        // gap of 3 costs one point. At 7.75, inner 5 / 2.5 = 2 gives 7 and outer 10.5 / 2.5 = 4.2
        // gives 5, so 7 stands.
        score = ((score - outerScore <= 2) ? score : (score - 1));
        // From 25.25 on, 22.5 / 2.5 = 9 leaves 0 and the shot reports -1.
        if (score <= 0)
        {
            return -1;
        }

        return score;
    }

    public override string Indicacion(PointF punto, float error_medio)
    {
        var score = Puntuacion(punto, error_medio);
        if (score == -1)
        {
            return Strings.MissMessage();
        }

        return score + Labels.qc(-1902776912);
    }

    protected override void SituaNumeros()
    {
        // Both lists are rebuilt from scratch, one entry per target in row-by-row order.
        m_lNumeros = new List<RectangleF>();
        m_lCentros = new List<PointF>();
        int column;
        int row;
        float cellWidth, cellHeight, left, top;
        int pageHeight;
        int pageWidth;
        PointF center;
        RectangleF singleDigit, doubleDigit;
        Size margin;
        MedidasPagina(out pageWidth, out pageHeight, out margin);
        cellWidth = (float)pageWidth / m_nDianasAncho;
        cellHeight = (float)pageHeight / m_nDianasAlto;
        left = margin.Width + (cellWidth - 2f * m_nRadio) / 2f;
        top = margin.Height + (cellHeight - 2f * m_nRadio) / 2f;
        for (row = 0; row < m_nDianasAlto; row++)
        {
            for (column = 0; column < m_nDianasAncho; column++)
            {
                center = new PointF(left + column * cellWidth + m_nRadio, top + row * cellHeight + m_nRadio);
                m_lCentros.Add(center);
                // Numbers 1–9 get a box r/3 wide starting 2r right of the circle's left edge; 10
                // and up get a box r/2 wide starting at 1.75r. At radius 22.75 the one-digit box
                // starts 45.5 to the right and is about 7.58 × 11.375.
                if (row * m_nDianasAncho + column + 1 < 10)
                {
                    singleDigit = new RectangleF(8f * m_nRadio / 4f + left + (column * cellWidth), top + (row * cellHeight), m_nRadio / 3f, m_nRadio / 2f);
                    m_lNumeros.Add(singleDigit);
                }
                else
                {
                    doubleDigit = new RectangleF(7f * m_nRadio / 4f + left + (column * cellWidth), top + (row * cellHeight), m_nRadio / 2f, m_nRadio / 2f);
                    m_lNumeros.Add(doubleDigit);
                }
            }
        }
    }

    public override bool DisparoValido(PointF tiro, int Nprueba)
    {
        try
        {
            // Nprueba counts from 1. The shot offset is added to that target's center to get page
            // coordinates, and a hit inside any target's number box is rejected.
            var punto = new PointF(tiro.X + m_lCentros[Nprueba - 1].X, tiro.Y + m_lCentros[Nprueba - 1].Y);
            foreach (var lNumero in m_lNumeros)
            {
                if (lNumero.Contains(punto))
                {
                    return false;
                }
            }
        }
        catch
        {
        }

        // Any exception, such as Nprueba outside 1..count or lists not yet built by SituaNumeros,
        // falls through to true.
        return true;
    }
}
