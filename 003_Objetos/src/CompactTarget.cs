/*
 * A fixed single target of radius 77.2, with a 10 zone 5.2 wide and rings 8 wide beyond it.
 * Encuadre caches the four corners of a square of side twice the radius, centered on the page.
 * CentrosDianas maps the midpoint of the detected frame to a pixel, and Puntuacion scores an
 * offset that Indicacion turns into text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(9, "C50")]
public sealed class CompactTarget : DianaBase
{
    public CompactTarget()
    {
        m_nRadio = 77.2f;
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.2f;
        m_nCirculo = 0.2f;
        m_bGuias = false;
    }

    protected override int Codigo
    {
        get
        {
            return 9;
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

    /// <summary>
    /// The setters here, in DianasV and in RadioDiana discard the value, so those settings cannot
    /// be changed through this class.
    /// </summary>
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
            return (float)Math.Round(0.04579593332112108, precision);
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
            return 77.2f;
        }
    }

    protected override void Encuadre()
    {
        // Built once: later calls keep the first corners until m_pEncuadre is set back to null.
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
            // With a 200-wide area and margin 10, left = 10 + (200 − 154.4) / 2 = 32.8.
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
        // The frame corners go to SituaDianas first. Then (0.5, 0.5), halfway across the frame, is
        // converted by Diana2Pantalla and rounded to whole pixels.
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
        if (distance <= 5.2)
        {
            return 10;
        }

        distance -= 5.2;
        // The remainder is split into rings of 8, and the quotient is rounded to precisionp digits
        // and then truncated. An adjusted distance of 21.2 gives 16 / 8 = 2 and a score of 7.
        var score = 9 - (int)Math.Round(distance / 8d, precisionp);
        // At 77.2, equal to the radius, (77.2 − 5.2) / 8 = 9 leaves 0, so the shot reports -1.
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
