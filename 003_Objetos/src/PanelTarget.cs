/*
 * A single target of radius 31.75 whose framing rectangle is wider than the circle. Encuadre
 * caches corners 25 units beyond each side of the square of side twice the radius horizontally,
 * but flush with it vertically. CentrosDianas maps the midpoint of the detected frame to one pixel
 * center. The setters of DianasH, DianasV and RadioDiana discard their values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(6, "BRT100")]
public sealed class PanelTarget : DianaBase
{
    public PanelTarget()
    {
        m_nRadio = 31.75f;
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.5f;
        m_nCirculo = 1f;
        m_bGuias = false;
    }

    protected override int Codigo
    {
        get
        {
            return 6;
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
            return (float)Math.Round(0.07688759034291866, precision);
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
            return 475;
        }
    }

    protected override float MaxRadio
    {
        get
        {
            return 31.75f;
        }
    }

    protected override void Encuadre()
    {
        // Built once, then reused while m_pEncuadre is non-null.
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
            // Page width 200 and margin 10 give left = 10 + (200 − 63.5) / 2 = 78.25, so the
            // corners sit at x 53.25 and 166.75.
            left = margin.Width + (areaWidth - 2f * m_nRadio) / 2f;
            top = margin.Height + (areaHeight - 2f * m_nRadio) / 2f;
            m_pEncuadre.Add(new Vector3D(left - 25f, top, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio + 25f, top, 0d));
            m_pEncuadre.Add(new Vector3D(left - 25f, top + 2f * m_nRadio, 0d));
            m_pEncuadre.Add(new Vector3D(left + 2f * m_nRadio + 25f, top + 2f * m_nRadio, 0d));
        }
    }

    public override Point[] CentrosDianas(Point[] encuadre)
    {
        // Requires at least four points; OrdenaEncuadre runs on them before indices 0–3 become the
        // corners for SituaDianas.
        OrdenaEncuadre(encuadre);
        var centers = new Point[1];
        var corners = new Vector3D[PuntosEncuadre];
        corners[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0d);
        corners[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0d);
        corners[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0d);
        corners[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0d);
        SituaDianas(corners);
        // The frame's extra width is the same on both sides, so its midpoint (0.5, 0.5) coincides
        // with the circle's center on the page.
        var center = new PointF(0.5f, 0.5f);
        center = Diana2Pantalla(center);
        centers[0] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
        return centers;
    }
}
