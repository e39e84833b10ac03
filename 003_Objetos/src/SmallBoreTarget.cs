/*
 * A single target of radius 22.75, framed by a square 40 units larger on every side than the
 * circle's box of side twice the radius. Encuadre caches those corners, and CentrosDianas maps the
 * frame's midpoint to one pixel center. Puntuacion scores a shot from both edges of a band 2.75
 * either side of its offset, and Indicacion turns the result into text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(4, "A10")]
public sealed class SmallBoreTarget : DianaBase
{
    public SmallBoreTarget()
    {
        m_nRadio = 22.75f;
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.2f;
        m_nCirculo = 0.15f;
        m_bGuias = false;
    }

    protected override int Codigo
    {
        get
        {
            return 4;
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

    public override int DianasH
    {
        get
        {
            return base.DianasH;
        }

        set
        {
        }
    }

    public override int DianasV
    {
        get
        {
            return base.DianasV;
        }

        set
        {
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

    public override float RadioEncuadre
    {
        get
        {
            return (float)Math.Round(0.05634437683119225, precision);
        }
    }

    public override string IndicacionEncuadre
    {
        get
        {
            return Strings.FramingHint();
        }
    }

    public override int MedidaMinima
    {
        get
        {
            return 410;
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
        // Built once; later calls reuse the corners while m_pEncuadre is non-null.
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
            // Page width 200 and margin 10 give left = 10 + (200 − 45.5) / 2 = 87.25, so the frame
            // runs from x 47.25 to 172.75.
            left = margin.Width + (areaWidth - 2f * m_nRadio) / 2f;
            top = margin.Height + (areaHeight - 2f * m_nRadio) / 2f;
            m_pEncuadre.Add(new Vector3D(left - 40f, top - 40f, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio + 40f, top - 40f, 0d));
            m_pEncuadre.Add(new Vector3D(left - 40f, top + 2f * m_nRadio + 40f, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio + 40f, top + 2f * m_nRadio + 40f, 0d));
        }
    }

    public override Point[] CentrosDianas(Point[] encuadre)
    {
        OrdenaEncuadre(encuadre);
        var centers = new Point[1];
        var corners = new Vector3D[PuntosEncuadre];
        corners[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0d);
        corners[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0d);
        corners[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0d);
        corners[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0d);
        // The first four points, after OrdenaEncuadre, become the corners for SituaDianas. The
        // frame extends evenly, so its midpoint (0.5, 0.5) coincides with the circle's center and
        // is converted by Diana2Pantalla.
        SituaDianas(corners);
        var center = new PointF(0.5f, 0.5f);
        center = Diana2Pantalla(center);
        centers[0] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
        return centers;
    }

    public override int Puntuacion(PointF punto, float error_medio)
    {
        var innerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) - 2.75;
        var outerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) + 2.75;
        // Offsets up to 2.75 score 10 outright.
        if (innerDistance <= 0.0)
        {
            return 10;
        }

        var score = 9 - (int)Math.Round(innerDistance / 2.5, precisionp);
        var outerScore = 9 - (int)Math.Round(outerDistance / 2.5, precisionp);
        // The quotients are 5.5 / 2.5 = 2.2 apart, so the scores differ by 2 or 3, and only a gap
        // of 3 costs a point. At 10.25, inner 7.5 / 2.5 = 3 gives 6 and outer 13 / 2.5 = 5.2 gives
        // 4, so 6 stands.
        score = ((score - outerScore <= 2) ? score : (score - 1));
        // From 25.25 on, (25.25 − 2.75) / 2.5 = 9 leaves 0 and the shot reports -1.
        if (score <= 0)
        {
            return -1;
        }

        return score;
    }

    public override string Indicacion(PointF punto, float error_medio)
    {
        var score = Puntuacion(punto, error_medio);
        // Only -1 becomes the miss message; every other score gets a suffix from Labels.
        if (score == -1)
        {
            return Strings.MissMessage();
        }

        return score + Labels.qc(-1902776912);
    }
}
