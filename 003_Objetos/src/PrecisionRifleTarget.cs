/*
 * A single target of radius 77.75, framed by the exact square of side twice the radius around it.
 * Encuadre caches that square's corners, and CentrosDianas maps the frame's midpoint to one pixel
 * center. Puntuacion scores a shot by checking both edges of a band 5.75 either side of its
 * offset, and Indicacion turns the result into text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(5, "P10")]
public sealed class PrecisionRifleTarget : DianaBase
{
    public PrecisionRifleTarget()
    {
        m_nRadio = 77.75f;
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
            return 5;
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
            return (float)Math.Round(0.04547521600727603, precision);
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
            return 787;
        }
    }

    protected override float MaxRadio
    {
        get
        {
            return 77.75f;
        }
    }

    protected override void Encuadre()
    {
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
            // Page width 200 and margin 10 give left = 10 + (200 − 155.5) / 2 = 32.25. The square
            // is only built while m_pEncuadre is null.
            left = margin.Width + (areaWidth - 2f * m_nRadio) / 2f;
            top = margin.Height + (areaHeight - 2f * m_nRadio) / 2f;
            m_pEncuadre.Add(new Vector3D(left, top, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio, top, 0d));
            m_pEncuadre.Add(new Vector3D(left, top + 2f * m_nRadio, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio, top + 2f * m_nRadio, 0d));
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
        // The first four points, after OrdenaEncuadre, go to SituaDianas as corners.
        // Diana2Pantalla then converts (0.5, 0.5), and the result is rounded to whole pixels.
        SituaDianas(corners);
        var center = new PointF(0.5f, 0.5f);
        center = Diana2Pantalla(center);
        centers[0] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
        return centers;
    }

    public override int Puntuacion(PointF punto, float error_medio)
    {
        var innerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) - 5.75;
        var outerDistance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) + 5.75;
        var score = 0;
        // If the inner edge is within 5.75, meaning an offset up to 11.5, the shot scores 10.
        // Beyond that, rings are 8 wide: an offset of 27.5 gives (21.75 − 5.75) / 8 = 2 and a
        // score of 7.
        if (innerDistance <= 5.75)
        {
            score = 10;
        }
        else
        {
            innerDistance -= 5.75;
            score = 9 - (int)Math.Round(innerDistance / 8d, precisionp);
        }

        int outerScore;
        // The outer edge reaches 10 only at offset 0. Otherwise its score is 9 minus offset / 8,
        // rounded to precisionp digits and truncated.
        if (outerDistance <= 5.75)
        {
            outerScore = 10;
        }
        else
        {
            outerDistance -= 5.75;
            outerScore = 9 - (int)Math.Round(outerDistance / 8d, precisionp);
        }

        // A gap above 1 costs one point. At 11.5 the inner score is 10, but 11.5 / 8 = 1.4375
        // gives an outer 8, so the shot scores 9. At 27.5 the outer score is 6, so 7 stands.
        score = ((score - outerScore <= 1) ? score : (score - 1));
        // From 83.5 on, (83.5 − 11.5) / 8 = 9 leaves 0 and the result is -1.
        if (score <= 0)
        {
            return -1;
        }

        return score;
    }

    public override string Indicacion(PointF punto, float error_medio)
    {
        var score = Puntuacion(punto, error_medio);
        // Only -1 becomes the miss message.
        if (score == -1)
        {
            return Strings.MissMessage();
        }

        return score + Labels.qc(-1902776912);
    }
}
