/*
 * A single target whose framing ratio, framing square and scoring rings all scale with the radius
 * held in m_nRadio. Encuadre caches the corners of a square of side twice the radius, centered on
 * the page. CentrosDianas maps the midpoint of the detected frame to one pixel center. Puntuacion
 * scores a shot in rings one tenth of the radius wide, and Indicacion turns that score into text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(7, "PCN")]
public sealed class AdjustableRadiusTarget : DianaBase
{
    public AdjustableRadiusTarget()
    {
        m_nRadio = 90f;
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.2f;
        m_nCirculo = 0.2f;
        m_bGuias = false;
        m_nCentroColor = 7;
    }

    protected override int Codigo
    {
        get
        {
            return 7;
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

    public override float RadioEncuadre
    {
        get
        {
            // At radius 90, 1.4142 × 90 = 127.278 and 5 / 127.278 ≈ 0.0393 before rounding to
            // precision digits, so a larger radius gives a smaller value.
            return (float)Math.Round(5.0 / (1.4142 * m_nRadio), precision);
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

    public override string RadioTxt
    {
        get
        {
            return m_nRadio.ToString(Labels.qc(-1902779599)) + Labels.qc(-1902778133);
        }
    }

    protected override float MaxRadio
    {
        get
        {
            float maxHorizontal, maxVertical;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            // A 200 × 300 page gives min(97.5, 147.5) = 97.5.
            maxHorizontal = (pageWidth - 5f) / 2f;
            maxVertical = (pageHeight - 5f) / 2f;
            return Math.Min(maxHorizontal, maxVertical);
        }
    }

    protected override void Encuadre()
    {
        // Corners are built once and kept while m_pEncuadre is non-null, so they reflect the
        // radius and page size at the first call.
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
            // Page width 200, margin 10 and radius 90 give left = 10 + (200 − 180) / 2 = 20, so
            // the square spans x 20 to 200.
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
        // encuadre needs four points: OrdenaEncuadre runs on it before indices 0–3 are copied, so
        // PuntosEncuadre must be at least 4.
        OrdenaEncuadre(encuadre);
        var centers = new Point[1];
        var corners = new Vector3D[PuntosEncuadre];
        corners[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0d);
        corners[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0d);
        corners[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0d);
        corners[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0d);
        // SituaDianas receives the corners first; Diana2Pantalla then converts (0.5, 0.5), halfway
        // across the frame, and the result is rounded to whole pixels.
        SituaDianas(corners);
        var center = new PointF(0.5f, 0.5f);
        center = Diana2Pantalla(center);
        centers[0] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
        return centers;
    }

    public override int Puntuacion(PointF punto, float error_medio)
    {
        // Offset length rounded to precision digits, less the mean error.
        var distance = Math.Round(Math.Sqrt(punto.X * punto.X + punto.Y * punto.Y), precision) - error_medio;
        var ringWidth = m_nRadio / 10f;
        // At radius 90 the ring width is 9: a distance of 40 with error 4 gives 10 - round(4) = 6;
        // distances at or below error score 10.
        if (distance <= 0)
        {
            return 10;
        }
        // The quotient is rounded to precisionp digits and then truncated by the int cast.
        var score = 10 - (int)Math.Round(distance / ringWidth, precisionp);
        // Ten ring widths or more, which is 90 at radius 90 with no error, leave 0 or less and
        // report -1.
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
