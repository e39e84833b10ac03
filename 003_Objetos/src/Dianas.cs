/*
 * Defines the target layouts built on DianaBase and the impact rules built on ImpactRule. Each
 * target sets its radius and target counts in its constructor. Encuadre lazily builds four
 * reference corners in page coordinates from MedidasPagina. CentrosDianas takes the four detected
 * corners back, passes them to SituaDianas, and converts normalized target positions to pixel
 * centres with Diana2Pantalla. Puntuacion and Indicacion turn a hole's offset from a centre and
 * its radius into a ring score or a miss message. The condition classes set met from one value or
 * a weighted sum, either directly or read by reflection from a PuntoImpacto.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using E_Sniper.Objetos;
using E_Sniper.Utiles;

/// <summary>
/// The first argument matches the value Codigo returns (8), and the same pairing holds for every
/// target class below.
/// </summary>
[OrderedText(8, "CBN")]
public sealed class StandardTarget : DianaBase
{
    public StandardTarget()
    {
        m_nRadio = 70;     // Radio de 7 cm.
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.2f;
        m_nCirculo = 0.2f;
        m_bGuias = false;
    }
    protected override int Codigo { get { return 8; } }
    /// <summary>
    /// Assignments are ignored, so the counts read through these properties stay as the constructor
    /// set them.
    /// </summary>
    public override int DianasH { get { return base.DianasH; } set { return; } }
    public override int DianasV { get { return base.DianasV; } set { return; } }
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
    public override string RadioTxt
    {
        get
        {
            return m_nRadio.ToString("F0") + " mm";
        }
    }
    /// <summary>
    /// 1.4142 approximates √2, so the divisor is the half-diagonal of the square Encuadre frames,
    /// whose half-side is m_nRadio plus its 20-unit margin. With m_nRadio = 70 that is 1.4142 × 90
    /// ≈ 127.3, so the value is about 0.0393 before rounding to precision decimals.
    /// </summary>
    public override float RadioEncuadre
    {
        get
        {
            return (float)Math.Round(5.0 / (1.4142 * (20 + m_nRadio)), precision);
        }
    }
    public override string IndicacionEncuadre { get { return Strings.FramingHint(); } }
    public override int MedidaMinima { get { return 630; } }
    protected override float MaxRadio
    {
        get
        {
            // Calculamos el tamaño máximo de la diana.
            // El radio se puede calcular como (alto - 45)/2
            // o (ancho - 45)/2
            float ancho;
            float alto;
            int A, L;
            Size Desplaza;

            MedidasPagina(out L, out A, out Desplaza);

            // Solving 2·R + 40 ≤ L − 5 for R gives (L − 45)/2, so the framing square with its
            // 20-unit margins on both sides still fits the page with 5 units to spare, the same
            // spare BullseyeTarget keeps.
            ancho = (L - 45.0f) / 2;
            alto = (A - 45.0f) / 2;

            // Page measures of 1000 by 800 give candidates of 477.5 and 377.5, and the smaller one
            // is kept so the target fits in both directions.
            return Math.Min(ancho, alto);
        }
    }
    /// <summary>
    /// Fills m_pEncuadre with the four reference corners of the framing square in page coordinates,
    /// derived from MedidasPagina, Desplaza and m_nRadio.
    /// </summary>
    protected override void Encuadre()
    {
        // While m_pEncuadre is non-null, later calls keep the cached list, so it has to be set
        // back to null before a new radius or page size takes effect.
        if (m_pEncuadre == null)
        {
            float ini_x;
            float ini_y;
            float caja_y;
            float caja_x;
            m_pEncuadre = new List<Vector3D>();

            int alto;
            int ancho;
            Size Desplaza;

            MedidasPagina(out alto, out ancho, out Desplaza);
            caja_y = alto;
            caja_x = ancho;
            // Centres a square of side 2·m_nRadio in the page area shifted by Desplaza: a first
            // measure of 600 with m_nRadio = 70 gives ini_x = Desplaza.Width + 230. caja_y, taken
            // from the first out value, feeds the x offset, and caja_x feeds the y offset.
            ini_x = (float)Desplaza.Width + (caja_y - 2 * m_nRadio) / 2;
            ini_y = (float)Desplaza.Height + (caja_x - 2 * m_nRadio) / 2;
            // Corners go in the order (min x, min y), (max x, min y), (min x, max y), (max x, max
            // y), each pushed 20 units outside the target's bounding square.
            m_pEncuadre.Add(new Vector3D(
                                                    ini_x - 20,    // x
                                                    ini_y - 20,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(
                                                    ini_x + 2 * m_nRadio + 20,    // x
                                                    ini_y - 20,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(
                                                    ini_x - 20,    // x
                                                    ini_y + 2 * m_nRadio + 20,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(
                                                    ini_x + 2 * m_nRadio + 20,    // x
                                                    ini_y + 2 * m_nRadio + 20,    // y
                                                    0.0));  // d
        }
    }
    /// <summary>
    /// aPoints must hold at least four points, and PuntosEncuadre must be at least four, or the
    /// indexing below throws. OrdenaEncuadre runs on the points before they are read.
    /// </summary>
    public override Point[] CentrosDianas(Point[] aPoints)
    {
        OrdenaEncuadre(aPoints);
        Point[] PuntosCentro = new Point[1];
        Vector3D[] aPoints_F = new Vector3D[PuntosEncuadre];
        aPoints_F[0] = new Vector3D((float)aPoints[0].X, (float)aPoints[0].Y, 0.0);
        aPoints_F[1] = new Vector3D((float)aPoints[1].X, (float)aPoints[1].Y, 0.0);
        aPoints_F[2] = new Vector3D((float)aPoints[2].X, (float)aPoints[2].Y, 0.0);
        aPoints_F[3] = new Vector3D((float)aPoints[3].X, (float)aPoints[3].Y, 0.0);

        // The corners go to SituaDianas first, and Diana2Pantalla is only called afterwards.
        SituaDianas(aPoints_F);

        // (0.5, 0.5) lies midway between the corners in the 0-to-1 coordinates that GridTarget
        // also uses, which is the single target's centre. The screen result is rounded to whole
        // pixels.
        PointF Pos = new PointF(0.5f, 0.5f);
        Pos = Diana2Pantalla(Pos);

        PuntosCentro[0] = new Point((int)Math.Round(Pos.X), (int)Math.Round(Pos.Y));
        return PuntosCentro;
    }
    /// <summary>
    /// Scores a hit from its offset posicion relative to the target centre and its radius r.
    /// rimpacto is how far the hole's nearest edge is from the centre, the ring width roja is a
    /// ninth of m_nRadio, and each whole ring width takes one point off 9.
    /// </summary>
    public override int Puntuacion(PointF posicion, float r)
    {
        // The distance is rounded to precision decimals before r is subtracted.
        double rimpacto = Math.Round(Math.Sqrt((double)(posicion.X * posicion.X + posicion.Y * posicion.Y)), precision) - r;

        float roja = m_nRadio / 9.0f;
        if (rimpacto <= 0)
            return 10;

        // The quotient is rounded to precisionp decimals and then truncated by the cast. With
        // m_nRadio = 70 (roja ≈ 7.78), a hole 20 from the centre with r = 4.44 gives rimpacto ≈
        // 15.56, which is two ring widths, so 9 − 2 = 7.
        int pu = 9 - (int)Math.Round(rimpacto / roja, precisionp);
        // Once rimpacto reaches about nine ring widths, that is about m_nRadio, pu falls to 0 or
        // below and -1 marks a miss.
        if (pu <= 0)
            return -1;
        return pu;
    }
    /// <summary>
    /// Only the -1 from Puntuacion becomes the localized miss message. Any other score is shown as
    /// a number of points.
    /// </summary>
    public override string Indicacion(PointF posicion, float r)
    {
        int p = Puntuacion(posicion, r);
        if (p == -1)
            return Strings.MissMessage();
        else
            return p.ToString() + " puntos";
    }

}

/// <summary>
/// Rule met when one value lies in the half-open range from LowerBound up to, but not including,
/// UpperBound.
/// </summary>
internal sealed class RangeCondition : ImpactRule
{
    protected double LowerBound, UpperBound;
    /// <summary>
    /// Bounds may be passed in either order, because they are sorted and rounded to 10 decimals.
    /// Passing (5, 2) gives the range 2 to 5, where 2 is met and 5 is not.
    /// </summary>
    internal RangeCondition(double mi, double ms, String cod)
        : base(1, 0.0, cod)
    {
        this.LowerBound = Math.Round(Math.Min(mi, ms), 10);
        this.UpperBound = Math.Round(Math.Max(mi, ms), 10);
    }

    /// <summary>
    /// Reads only p[0], so p must have at least one element.
    /// </summary>
    internal override void Evaluate(double[] p)
    {
        met = p[0] >= LowerBound && p[0] < UpperBound;
    }

    internal override void Evaluate(PuntoImpacto p)
    {
        double punt = Convert.ToDouble(targetProperty.GetValue(p, null));
        met = (punt >= LowerBound && punt < UpperBound);
    }
}

/// <summary>
/// Rule met when a weighted sum of the inputs reaches threshold. The weights and threshold fields
/// belong to the base class.
/// </summary>
internal sealed class LinearCondition : ImpactRule
{
    internal LinearCondition(List<ImpactRule> lHijos, double valorCumple)
        : base(lHijos, valorCumple)
    {
    }

    /// <summary>
    /// p needs at least weights.Length elements, and each product is rounded to 10 decimals before
    /// summing. Weights {0.5, 2} with p {4, 1} give 2 + 2 = 4, which is met for any threshold of 4
    /// or less.
    /// </summary>
    internal override void Evaluate(double[] p)
    {
        double suma = 0.0;
        for (int i = 0; i < weights.Length; i++)
            suma += Math.Round(p[i] * weights[i], 10);
        met = suma >= threshold;
    }

    internal override void Evaluate(PuntoImpacto p)
    {
    }
}

/// <summary>
/// Same constructor values, framing corners, RadioEncuadre and MaxRadio as StandardTarget. It
/// differs in Codigo and in scoring ten rings instead of nine.
/// </summary>
[OrderedText(15, "CBN2")]
public sealed class FineTarget : DianaBase
{
	public FineTarget() 
	{
		m_nRadio = 70; // Radio de 7 cm.
		m_nDianasAncho = 1;
		m_nDianasAlto = 1;
		m_nMinDianasX = 1;
		m_nMinDianasY = 1;
		m_nGuias = 0.2f;
		m_nCirculo = 0.2f;
		m_bGuias = false;
	}
	protected override int Codigo { get { return 15; } }
	public override int DianasH { get { return base.DianasH; } set { return; } }
	public override int DianasV { get { return base.DianasV; } set { return; } }
	public override float AnchoDiana { get{ return base.AnchoDiana;} set { base.AnchoDiana = value;}}
	public override string RadioTxt { get { return m_nRadio.ToString("F0") + " mm"; } }
	public override float RadioEncuadre { get { return (float) Math.Round(5.0/(1.4142*(20+m_nRadio)), precision); } }
	public override string IndicacionEncuadre { get { return Strings.FramingHint(); } }
	public override int MedidaMinima { get { return 630; } }
	protected override float MaxRadio 
	{ 
		get
		{ 
			// Calculamos el tamaño máximo de la diana.
			// El radio se puede calcular como (alto - 45)/2
			// o (ancho - 45)/2
			float ancho;
			float alto;
			int A, L;
			System.Drawing.Size Desplaza ;
		
			MedidasPagina(out L, out A, out Desplaza);
					
			ancho = (L-45.0f)/2;
			alto = (A-45.0f)/2;
			
			return Math.Min(ancho, alto);
		}
	}
	protected override void Encuadre()
	{
		if(m_pEncuadre == null)
		{
			float ini_x;
			float ini_y;
			float caja_y;
			float caja_x;
			m_pEncuadre = new List<Vector3D>();

            int quieto;
            int mueve;
            Size Desplaza;

			// quieto, the first out value, sizes the x offset, just as alto does in
			// StandardTarget.
			MedidasPagina(out quieto, out mueve, out Desplaza);
			caja_y = quieto;
			caja_x = mueve;
			ini_x = (float)Desplaza.Width + (caja_y - 2*m_nRadio)/2;
			ini_y = (float)Desplaza.Height + (caja_x - 2*m_nRadio)/2;
			m_pEncuadre.Add(new Vector3D(
				ini_x-20,    // x
				ini_y-20,    // y
				0.0));  // d
			m_pEncuadre.Add(new Vector3D(
				ini_x+2*m_nRadio + 20,    // x
				ini_y-20,    // y
				0.0));  // d
			m_pEncuadre.Add(new Vector3D(
				ini_x-20,    // x
				ini_y+2*m_nRadio + 20,    // y
				0.0));  // d
			m_pEncuadre.Add(new Vector3D(
				ini_x+2*m_nRadio + 20,    // x
				ini_y+2*m_nRadio + 20,    // y
				0.0));  // d
		}
	}
	public override Point[] CentrosDianas(Point[] aPoints)
	{
		OrdenaEncuadre(aPoints);
		Point[] PuntosCentro = new Point[1];
		Vector3D [] aPoints_F = new Vector3D[PuntosEncuadre];
		aPoints_F[0]=new Vector3D((float)aPoints[0].X,(float)aPoints[0].Y,0.0);
		aPoints_F[1]=new Vector3D((float)aPoints[1].X,(float)aPoints[1].Y,0.0);
		aPoints_F[2]=new Vector3D((float)aPoints[2].X,(float)aPoints[2].Y,0.0);
		aPoints_F[3]=new Vector3D((float)aPoints[3].X,(float)aPoints[3].Y,0.0);

		SituaDianas(aPoints_F);

		PointF Pos = new PointF(0.5f, 0.5f);
		Pos = Diana2Pantalla(Pos);

		PuntosCentro[0] = new Point((int)Math.Round(Pos.X), (int)Math.Round(Pos.Y));
		return PuntosCentro;
	}
	public override int Puntuacion(PointF posicion, float r)
	{
		double rimpacto = Math.Round(Math.Sqrt((double)(posicion.X * posicion.X + posicion.Y * posicion.Y)), precision) - r;
		
		// This target uses ten rings of a tenth of the radius each; like the other targets, a hit
		// whose edge reaches the centre (rimpacto <= 0) scores 10.
		float roja = m_nRadio/10.0f;
		if (rimpacto <= 0)
			return 10;
		
		// With m_nRadio = 70 (roja = 7), offset (30, 40) and r = 5 give rimpacto 45, about 6.43
		// ring widths, truncated to 6, so 10 − 6 = 4. A rimpacto of 70 or more yields -1.
		int pu = 10 - (int)Math.Round(rimpacto/roja, precisionp);
		if (pu <= 0)
			return -1;
		return pu;
	}
	public override string Indicacion(PointF posicion, float r)
	{
		int p = Puntuacion(posicion, r);
		if (p == -1)
			return Strings.MissMessage();
		else
			return p.ToString() + " puntos";
	}

}

/// <summary>
/// Rule met when the single value reaches Threshold, inclusive. Unlike RangeCondition, there is no
/// upper bound.
/// </summary>
internal sealed class ThresholdCondition : ImpactRule
{
	protected double Threshold;
	internal ThresholdCondition(double mi, String cod) : base(1, 0.0, cod)
	{
		// The constructor rounds to 10 decimals, but SetThreshold stores its argument unrounded.
		this.Threshold = Math.Round(mi, 10);
	}
	internal double GetThreshold() { return Threshold; }
	internal void SetThreshold(double v) { Threshold = v; }

	internal override void Evaluate(double[] p)
	{
		met = p[0] >= Threshold;
	}

	internal override void Evaluate(PuntoImpacto p)
	{
		// Uses the same reflection read and double conversion as RangeCondition's PuntoImpacto
		// overload.
		met = Convert.ToDouble(targetProperty.GetValue(p, null)) >= Threshold;
	}

}
/// <summary>
/// Larger single target whose framing corners sit exactly on its bounding square with no margin,
/// which is reflected in its RadioEncuadre and MaxRadio.
/// </summary>
[OrderedText(11, "CCN")]
public sealed class BullseyeTarget : DianaBase
{
    public BullseyeTarget()
    {
        m_nRadio = 80;     // Radio de 8 cm.
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
        m_nGuias = 0.2f;
        m_nCirculo = 0.2f;
        m_bGuias = false;
        m_nCentroColor = 4;
    }
    protected override int Codigo { get { return 11; } }
    public override ParClaveValor<Color, String> ColorCentro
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
    public override int DianasH { get { return base.DianasH; } set { return; } }
    public override int DianasV { get { return base.DianasV; } set { return; } }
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
    public override string RadioTxt
    {
        get
        {
            return m_nRadio.ToString("F0") + " mm";
        }
    }
    public override float RadioEncuadre
    {
        get
        {
            // Without the 20-unit margin the half-diagonal is √2·m_nRadio: 1.4142 × 80 ≈ 113.1,
            // giving about 0.0442.
            return (float)Math.Round(5.0 / (1.4142 * m_nRadio), precision);
        }
    }
    public override string IndicacionEncuadre { get { return Strings.FramingHint(); } }
    public override int MedidaMinima { get { return 630; } }
    protected override float MaxRadio
    {
        get
        {
            // Calculamos el tamaño máximo de la diana.
            // El radio se puede calcular como (alto - 5)/2
            // o (ancho - 5)/2
            float ancho;
            float alto;
            int A, L;
            Size Desplaza;

            MedidasPagina(out L, out A, out Desplaza);

            // With no margin around the framing square, 2·R ≤ L − 5 leaves the same 5-unit spare
            // as StandardTarget.
            ancho = (L - 5.0f) / 2;
            alto = (A - 5.0f) / 2;

            return Math.Min(ancho, alto);
        }
    }
    protected override void Encuadre()
    {
        if (m_pEncuadre == null)
        {
            float ini_x;
            float ini_y;
            float caja_y;
            float caja_x;
            m_pEncuadre = new List<Vector3D>();

            int alto;
            int ancho;
            Size Desplaza;
            

            MedidasPagina(out alto, out ancho, out Desplaza);
            caja_y = alto;
            caja_x = ancho;
            ini_x = (float)Desplaza.Width + (caja_y - 2 * m_nRadio) / 2;
            ini_y = (float)Desplaza.Height + (caja_x - 2 * m_nRadio) / 2;
            // Corners lie on the target's bounding square, in the same order as StandardTarget's.
            m_pEncuadre.Add(new Vector3D(ini_x,    // x
                                                    ini_y,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + 2 * m_nRadio,    // x
                                                    ini_y,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x,    // x
                                                    ini_y + 2 * m_nRadio,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + 2 * m_nRadio,    // x
                                                    ini_y + 2 * m_nRadio,    // y
                                                    0.0));  // d
        }
    }
    public override Point[] CentrosDianas(Point[] aPoints)
    {
        OrdenaEncuadre(aPoints);
        Point[] PuntosCentro = new Point[1];
        Vector3D[] aPoints_F = new Vector3D[PuntosEncuadre];
        aPoints_F[0] = new Vector3D((float)aPoints[0].X, (float)aPoints[0].Y, 0.0);
        aPoints_F[1] = new Vector3D((float)aPoints[1].X, (float)aPoints[1].Y, 0.0);
        aPoints_F[2] = new Vector3D((float)aPoints[2].X, (float)aPoints[2].Y, 0.0);
        aPoints_F[3] = new Vector3D((float)aPoints[3].X, (float)aPoints[3].Y, 0.0);

        SituaDianas(aPoints_F);

        PointF Pos = new PointF(0.5f, 0.5f);
        Pos = Diana2Pantalla(Pos);

        PuntosCentro[0] = new Point((int)Math.Round(Pos.X), (int)Math.Round(Pos.Y));
        return PuntosCentro;
    }
    public override int Puntuacion(PointF posicion, float r)
    {
        double rimpacto = Math.Round(Math.Sqrt((double)(posicion.X * posicion.X + posicion.Y * posicion.Y)), precision) - r;

        float roja = m_nRadio / 9.0f;
        if (rimpacto <= 0)
            return 10;

        // Uses the same nine-ring scheme with roja = 80/9 ≈ 8.89. Offset (30, 40) with r = 5 gives
        // rimpacto 45, about 5.06 ring widths, so 9 − 5 = 4.
        int pu = 9 - (int)Math.Round(rimpacto / roja, precisionp);
        if (pu <= 0)
            return -1;
        return pu;
    }
    public override string Indicacion(PointF posicion, float r)
    {
        int p = Puntuacion(posicion, r);
        if (p == -1)
            return Strings.MissMessage();
        else
            return p.ToString() + " puntos";
    }

}
/// <summary>
/// Single target framed like BullseyeTarget, with a larger MedidaMinima. It has no scoring
/// override, so Puntuacion and Indicacion come from DianaBase.
/// </summary>
[OrderedText(3, "CIR")]
public sealed class CircleTarget : DianaBase
{
    public CircleTarget()
    {
        m_nRadio = 90;     // Radio de 9 cm.
        m_nCirculo = 0.5f;
        m_nDianasAncho = 1;
        m_nDianasAlto = 1;
        m_nMinDianasX = 1;
        m_nMinDianasY = 1;
    }
    protected override int Codigo { get { return 3; } }
    public override ParClaveValor<Color, String> ColorCentro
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
    public override int DianasH { get { return base.DianasH; } set { return; } }
    public override int DianasV { get { return base.DianasV; } set { return; } }
    public override string RadioTxt
    {
        get
        {
            return m_nRadio.ToString("F0") + " mm";
        }
    }
    public override float RadioEncuadre
    {
        get
        {
            // Half-diagonal √2 × 90 ≈ 127.3, giving about 0.0393.
            return (float)Math.Round(5.0 / (1.4142 * m_nRadio), precision);
        }
    }
    public override string IndicacionEncuadre { get { return Strings.FramingHint(); } }

    public override int MedidaMinima { get { return 820; } }
    protected override float MaxRadio
    {
        get
        {
            // Calculamos el tamaño máximo de la diana.
            // El radio se puede calcular como (alto - 5)/2
            // o (ancho - 5)/2
            float ancho;
            float alto;
            int A, L;
            Size Desplaza;

            MedidasPagina(out L, out A, out Desplaza);

            ancho = (L - 5.0f) / 2;
            alto = (A - 5.0f) / 2;

            return Math.Min(ancho, alto);
        }
    }
    protected override void Encuadre()
    {
        if (m_pEncuadre == null)
        {
            float ini_x;
            float ini_y;
            float caja_y;
            float caja_x;
            m_pEncuadre = new List<Vector3D>();

            int alto;
            int ancho;
            Size Desplaza;

            MedidasPagina(out alto, out ancho, out Desplaza);
            caja_y = alto;
            caja_x = ancho;
            ini_x = (float)Desplaza.Width + (caja_y - 2 * m_nRadio) / 2;
            ini_y = (float)Desplaza.Height + (caja_x - 2 * m_nRadio) / 2;
            m_pEncuadre.Add(new Vector3D(ini_x,    // x
                                                    ini_y,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + 2 * m_nRadio,    // x
                                                    ini_y,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x,    // x
                                                    ini_y + 2 * m_nRadio,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + 2 * m_nRadio,    // x
                                                    ini_y + 2 * m_nRadio,    // y
                                                    0.0));  // d
        }
    }
    public override Point[] CentrosDianas(Point[] aPoints)
    {
        OrdenaEncuadre(aPoints);
        Point[] PuntosCentro = new Point[1];
        Vector3D[] aPoints_F = new Vector3D[PuntosEncuadre];
        aPoints_F[0] = new Vector3D((float)aPoints[0].X, (float)aPoints[0].Y, 0.0);
        aPoints_F[1] = new Vector3D((float)aPoints[1].X, (float)aPoints[1].Y, 0.0);
        aPoints_F[2] = new Vector3D((float)aPoints[2].X, (float)aPoints[2].Y, 0.0);
        aPoints_F[3] = new Vector3D((float)aPoints[3].X, (float)aPoints[3].Y, 0.0);

        SituaDianas(aPoints_F);

        PointF Pos = new PointF(0.5f, 0.5f);
        Pos = Diana2Pantalla(Pos);

        PuntosCentro[0] = new Point((int)Math.Round(Pos.X), (int)Math.Round(Pos.Y));
        return PuntosCentro;
    }
}

/// <summary>
/// Grid of equal targets whose framing corners are the centres of the four corner targets. It also
/// records one rectangle per target in m_lNumeros, which DisparoValido treats as off-limits.
/// </summary>
[OrderedText(2, "CCR")]
public sealed class GridTarget : DianaBase
{
    /// <summary>
    /// A minimum of two across and two down is the floor MaxRadio applies to the counts.
    /// </summary>
    public GridTarget()
    {
        m_nRadio = 45;     // Radio de 4,5 cm.
        m_nCirculo = 0.5f;
        m_nDianasAncho = 2;
        m_nDianasAlto = 2;
        m_nMinDianasX = 2;
        m_nMinDianasY = 2;
    }
    protected override int Codigo { get { return 2; } }
    public override string RadioTxt
    {
        get
        {
            return m_nRadio.ToString("F0") + " mm";
        }
    }
    [Browsable(true)]
    public override ParClaveValor<Color, String> ColorCentro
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
    public override string IndicacionEncuadre
    {
        get
        {
            // The arguments are the 1-based numbers of the four corner targets, counted left to
            // right and top to bottom. For 3 across and 2 down they are 1, 3, 4 and 6.
            return string.Format(Strings.GridFormat(),
                                        1,
                                        m_nDianasAncho,
                                        1 + m_nDianasAncho * (m_nDianasAlto - 1),
                                        m_nDianasAlto * m_nDianasAncho);
        }
    }
    public override int MedidaMinima { get { return 820; } }
    protected override float MaxRadio
    {
        get
        {
            // Calculamos el tamaño máximo de la diana.
            float ancho;
            float alto;
            int A, L;
            Size Desplaza;

            MedidasPagina(out L, out A, out Desplaza);

            // Each target gets an equal share of the page, and the radius is half of it, with
            // counts floored at the minimums. An 800-wide page with 2 across gives 200, and the
            // smaller of the two directions wins.
            ancho = (L) / (2f * Math.Max(m_nDianasAncho, m_nMinDianasX));
            alto = (A) / (2f * Math.Max(m_nDianasAlto, m_nMinDianasY));

            return Math.Min(ancho, alto);
        }
    }
    protected override void Encuadre()
    {
        if (m_pEncuadre == null)
        {
            float ini_x;
            float ini_y;
            float caja_y;
            float caja_x;
            m_pEncuadre = new List<Vector3D>();

            int alto;
            int ancho;
            Size Desplaza;


            MedidasPagina(out alto, out ancho, out Desplaza);

            // Each cell takes an equal share of the measure. A first measure of 800 with 2 across
            // gives 400-wide cells, and with m_nRadio = 45 ini_x is Desplaza.Width + 155, the left
            // edge of the first target inside its cell.
            caja_y = (float)alto / m_nDianasAncho;
            caja_x = (float)ancho / m_nDianasAlto;
            ini_x = Desplaza.Width + (caja_y - 2 * m_nRadio) / 2;
            ini_y = Desplaza.Height + (caja_x - 2 * m_nRadio) / 2;
            // Continuing the example, x is Desplaza.Width + 200 for the left column and + 600 for
            // the right.
            m_pEncuadre.Add(new Vector3D(ini_x + m_nRadio,    // x
                                                    ini_y + m_nRadio,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + m_nRadio + (m_nDianasAncho - 1) * caja_y,    // x
                                                    ini_y + m_nRadio,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + m_nRadio,    // x
                                                    ini_y + m_nRadio + (m_nDianasAlto - 1) * caja_x,    // y
                                                    0.0));  // d
            m_pEncuadre.Add(new Vector3D(ini_x + m_nRadio + (m_nDianasAncho - 1) * caja_y,    // x
                                                    ini_y + m_nRadio + (m_nDianasAlto - 1) * caja_x,    // y
                                                    0.0));  // d
        }
    }
    /// <summary>
    /// Returns one centre per target, indexed j + i·m_nDianasAncho to follow the left-to-right,
    /// top-to-bottom numbering.
    /// </summary>
    public override Point[] CentrosDianas(Point[] aPoints)
    {
        OrdenaEncuadre(aPoints);
        Point[] PuntosCentro = new Point[m_nDianasAncho * m_nDianasAlto];

        Vector3D[] aPoints_F = new Vector3D[PuntosEncuadre];
        aPoints_F[0] = new Vector3D((float)aPoints[0].X, (float)aPoints[0].Y, 0.0);
        aPoints_F[1] = new Vector3D((float)aPoints[1].X, (float)aPoints[1].Y, 0.0);
        aPoints_F[2] = new Vector3D((float)aPoints[2].X, (float)aPoints[2].Y, 0.0);
        aPoints_F[3] = new Vector3D((float)aPoints[3].X, (float)aPoints[3].Y, 0.0);
        SituaDianas(aPoints_F);

            // Buscamos el centro de cada diana.
            // Se ordena en sentido iz->der y de arriba->abajo.
        for (int i = 0; i < m_nDianasAlto; i++)
            for (int j = 0; j < m_nDianasAncho; j++)
            {
                // Normalized coordinates run from 0 at the first corner target to 1 at the last,
                // so with 3 across j gives 0, 0.5 and 1. Dividing by the count minus one needs at
                // least two targets in each direction.
                PointF Pos = new PointF((float)j / (m_nDianasAncho - 1), (float)i / (m_nDianasAlto - 1));
                Pos = Diana2Pantalla(Pos);

                PuntosCentro[j + i * m_nDianasAncho] = new Point((int)Math.Round(Pos.X), (int)Math.Round(Pos.Y));
            }

        return PuntosCentro;
    }
    /// <summary>
    /// Rebuilds m_lCentros and m_lNumeros from scratch on every call, using the same cell layout as
    /// Encuadre. Both lists follow the target numbering, so DisparoValido can index m_lCentros by
    /// shot number minus one.
    /// </summary>
    protected override void SituaNumeros()
    {
        m_lNumeros = new List<RectangleF>();
        m_lCentros = new List<PointF>();

        int alto;
        int ancho;
        Size Desplaza;

        MedidasPagina(out alto, out ancho, out Desplaza);

        float caja_y = (float)alto / m_nDianasAncho;
        float caja_x = (float)ancho / m_nDianasAlto;
        float ini_x = Desplaza.Width + (caja_y - 2 * m_nRadio) / 2;
        float ini_y = Desplaza.Height + (caja_x - 2 * m_nRadio) / 2;

        for (int i = 0; i < m_nDianasAlto; i++)
            for (int j = 0; j < m_nDianasAncho; j++)
            {
                PointF centro = new PointF(
                    ini_x + j * caja_y + m_nRadio,
                    ini_y + i * caja_x + m_nRadio); m_lCentros.Add(centro);

                // Targets 1 to 9 get a box a third of the radius wide, and two-digit numbers get
                // one half the radius wide. With m_nRadio = 45 the box starts 81 past the target's
                // left edge, 0.8 radius right of its centre, at the target's top, and is 15 wide
                // for a single digit.
                if ((i * m_nDianasAncho + j + 1) < 10)
                {
                    RectangleF tapan = new RectangleF(9 * m_nRadio / 5 + ini_x + j * caja_y,
                                                        ini_y + i * caja_x,
                                                        m_nRadio / 3,
                                                        m_nRadio / 2);
                    m_lNumeros.Add(tapan);
                }
                else
                {
                    RectangleF tapan = new RectangleF(9 * m_nRadio / 5 + ini_x + j * caja_y,
                                                        ini_y + i * caja_x,
                                                        m_nRadio / 2,
                                                        m_nRadio / 2);
                    m_lNumeros.Add(tapan);
                }
            }
    }
    /// <summary>
    /// posicion is relative to the centre of target number disp, counted from 1. Adding that centre
    /// gives page coordinates, and the shot is invalid if it lands in any target's number box. If
    /// the lookup throws, for instance when disp is out of range or SituaNumeros has not run, the
    /// exception is swallowed and the shot counts as valid.
    /// </summary>
    public override bool DisparoValido(PointF posicion, int disp)
    {
        try
        {
            PointF p = new PointF(posicion.X + m_lCentros[disp - 1].X, posicion.Y + m_lCentros[disp - 1].Y);
            foreach (RectangleF r in m_lNumeros)
                if (r.Contains(p))
                    return false;
        }
        catch
        { }

        return true;
    }
}
