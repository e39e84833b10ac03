/*
 * Describes a sheet of 36 targets in a 6 × 6 grid inside one framing square whose side is twice
 * the 80-unit radius. The constructor sets only the radius; every other setting comes from
 * DianaBase. Encuadre caches that square's corners, and CentrosDianas maps each grid cell's center
 * through the detected frame to a pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.Objetos;

[OrderedText(16, "ADJ")]
public sealed class FreeGridTarget : DianaBase
{
    public FreeGridTarget()
    {
        m_nRadio = 80f;
    }

    protected override int Codigo
    {
        get
        {
            return 16;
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
            return 0f;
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
            return 0f;
        }
    }

    protected override void Encuadre()
    {
        // Computed once and reused while m_pEncuadre is non-null. With radius 80 the square is 160
        // units on each side, centered in the page area and offset by the margin.
        if (m_pEncuadre == null)
        {
            m_pEncuadre = new List<Vector3D>();

            float left, top, areaWidth, areaHeight;
            int pageHeight, pageWidth;
            Size margin;
            MedidasPagina(out pageWidth, out pageHeight, out margin);
            areaWidth = pageWidth;
            areaHeight = pageHeight;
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
        // encuadre needs at least four points. OrdenaEncuadre runs on them before indices 0–3
        // become the corners passed to SituaDianas.
        OrdenaEncuadre(encuadre);
        var centers = new Point[36];
        var corners = new Vector3D[PuntosEncuadre];
        corners[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0d);
        corners[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0d);
        corners[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0d);
        corners[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0d);
        SituaDianas(corners);
        for (var i = 0; i < 6; i++)
        {
            for (var j = 0; j < 6; j++)
            {
                // (2i + 1) / 12 gives 1/12, 3/12 … 11/12, the middles of six equal slices, so i =
                // 2, j = 0 is (5/12, 1/12).
                var center = new PointF((2 * i + 1) / 12f, (2 * j + 1) / 12f);
                center = Diana2Pantalla(center);
                // i is the column and j the row, so the array is filled row by row: column 2 of
                // row 0 lands at index 2, and column 0 of row 1 at index 6.
                centers[i + j * 6] = new Point((int)Math.Round(center.X), (int)Math.Round(center.Y));
            }
        }

        return centers;
    }
}
