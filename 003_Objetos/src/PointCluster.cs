using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;

/// <summary>
/// The first call returns the resource string for the current culture; later calls return the value
/// passed in unchanged.
/// </summary>
public sealed class LocalizedCategoryAttribute : CategoryAttribute
{
    private bool _init = true;

    public LocalizedCategoryAttribute(string category) : base(category)
    {
    }

    protected override string GetLocalizedString(string value)
    {
        if (_init)
        {
            _init = false;
            // The result can be null when the key is missing from the resources.
            string s = Strings.GetResourceManager().GetString(value, System.Threading.Thread.CurrentThread.CurrentCulture);

            return s;
        }
        else
        {
            return value;
        }
    }

}

/// <summary>
/// Collects delta samples that share one anchor position and estimates a square area from the
/// spread of those samples.
/// </summary>
public sealed class PointCluster
{

    private double dtotal;
    private double dmin;
    private double dmax;
    private int numPuntos;
    private int xAncla;
    private int yAncla;
    private List<Vector3D> arrTotal = new List<Vector3D>();

    public PointCluster()
    {
        dmax = 0;
        dtotal = 0;
        // Starts at infinity so the first sample always sets the minimum.
        dmin = double.PositiveInfinity;
        numPuntos = 0;
        xAncla = 0;
        yAncla = 0;
    }

    public PointCluster(PlayerRecord muestra)
        : this()
    {
        TryAddSample(muestra);
    }

    /// <summary>
    /// Returns RectangleF.Empty unless at least three samples exist and more than two survive the
    /// outlier filter.
    /// </summary>
    public RectangleF ComputeBounds(int trip)
    {
        RectangleF area = RectangleF.Empty;
        if (PointCount() >= 3)
        {
            List<Vector3D> auxarrTotal = new List<Vector3D>();
            List<double> promedios = new List<double>();
            for (var j = 0; j < arrTotal.Count; j++)
            {
                double maxDist = 0;
                // Z of each entry accumulates the sum of distances from sample j to every other
                // sample.
                auxarrTotal.Add(new Vector3D(j, 0, 0));
                for (var i = 0; i < arrTotal.Count; i++)
                {
                    if (j != i)
                    {
                        double dist = (arrTotal[j] - arrTotal[i]).Length();
                        if (dist > maxDist)
                        {
                            maxDist = dist;
                        }
                        auxarrTotal[j].Z(auxarrTotal[j].Z() + dist);
                    }
                }

                // Drops the largest distance and averages the rest over Count-2 values; with 4
                // samples at distances 1, 2, 5 the score is (8-5)/2 = 1.5.
                auxarrTotal[j].Z((auxarrTotal[j].Z() - maxDist) / (arrTotal.Count - 2));
                promedios.Add(auxarrTotal[j].Z());
            }

            //añado los centrales a la lista
            List<Vector3D> arrTotal2 = new List<Vector3D>();
            promedios.Sort();
            // The cut-off is the highest score scaled by lowest/median plus
            // (1+lowest/highest)^trip; a median score of zero divides by zero.
            double auxprom = promedios[promedios.Count - 1] * (promedios[0] / promedios[promedios.Count / 2]) + Math.Pow(1 + promedios[0] / promedios[promedios.Count - 1], trip);
            for (var j = 0; j < arrTotal.Count; j++)
            {
                // trip 0 skips the filter and keeps every sample.
                if (trip == 0 || auxarrTotal[j].Z() <= auxprom)
                {
                    arrTotal2.Add(arrTotal[j]);
                }
            }

            if (arrTotal2.Count > 2)
            {
                List<Vector3D> diagonales = new List<Vector3D>();
                //Busco la maxima diagonal
                for (var j = 0; j < arrTotal2.Count - 1; j++)
                {
                    for (var i = j + 1; i < arrTotal2.Count; i++)
                    {
                        diagonales.Add(new Vector3D(j, i, (arrTotal2[j] - arrTotal2[i]).Length()));
                    }
                }

                // After sorting by length the last entry holds the farthest pair of kept samples.
                diagonales.Sort(new DistanceComparer());
                Vector3D ultimoP = diagonales[diagonales.Count - 1];
                Vector3D p1 = arrTotal2[(int)ultimoP.X()];
                Vector3D p2 = arrTotal2[(int)ultimoP.Y()];
                // The longest distance is used directly as the side of the square.
                double sqrArea = Math.Round((p2 - p1).Length(), 2);

                Vector3D p = 0.5 * (p2 - p1);
                p = p1 + p;
                // Shifts from the midpoint of the pair by half a side, so the square is centred on
                // that midpoint; points (0,0) and (4,0) give side 4 and origin (0,-2).
                p = p - new Vector3D(sqrArea / 2, sqrArea / 2, 0);
                area = new RectangleF((float)p.X(), (float)p.Y(), (float)sqrArea, (float)sqrArea);
            }
        }

        return area;
    }

    public double MaxDistance()
    {
        return dmax;
    }
    private void setDMax(double value)
    {
        dmax = value;
    }

    public double MinDistance()
    {
        return dmin;
    }
    private void setDMin(double value)
    {
        dmin = value;
    }

    public double TotalDistance()
    {
        return dtotal;
    }
    private void setDTotal(double value)
    {
        dtotal = value;
    }

    public int PointCount()
    {
        return numPuntos;
    }
    private void setNumPuntos(int value)
    {
        numPuntos = value;
    }

    public int AnchorX()
    {
        return xAncla;
    }
    private void setXAncla(int value)
    {
        xAncla = value;
    }

    public int AnchorY()
    {
        return yAncla;
    }
    private void setYAncla(int value)
    {
        yAncla = value;
    }

    public bool TryAddSample(PlayerRecord ed)
    {
        // A zero anchor counts as unset, so the first sample fixes it; AnchorY is set only
        // together with AnchorX.
        if (AnchorX() == 0)
        {
            setXAncla(ed.Tirador());
            if (AnchorY() == 0)
            {
                setYAncla(ed.DShot());
            }
        }

        //Establece sólo con los mismos pares
        if (ed.Tirador() == AnchorX()
            && ed.DShot() == AnchorY())
        {
            // Samples at another position are rejected and leave all statistics untouched.
            double dist = Math.Sqrt((double)(ed.Horizontal() * ed.Horizontal()) + (double)(ed.Vertical() * ed.Vertical()));
            if (dist > MaxDistance())
            {
                setDMax(dist);
            }

            if (dist < MinDistance())
            {
                setDMin(dist);
            }

            setDTotal(TotalDistance() + dist);
            setNumPuntos(PointCount() + 1);

            arrTotal.Add(new Vector3D(ed.Horizontal(), ed.Vertical(), 0));
            return true;
        }

        return false;
    }

    private sealed class DistanceComparer : IComparer<Vector3D>
    {
        public int Compare(Vector3D a, Vector3D b)
        {
            // Orders by Z only, which holds the distance in the pair entries.
            if (a.Z() < b.Z())
            {
                return -1;
            }
            if (a.Z() > b.Z())
            {
                return 1;
            }
            return 0;
        }
    }

}

public sealed class OrderedTextAttribute : Attribute
{
    private int categoria;
    private string nombre = string.Empty;

    public OrderedTextAttribute(int ind, string cat)
    {
        categoria = ind;
        nombre = cat;
    }

    public int Order()
    {
        return categoria;
    }

    public string Text()
    {
        return nombre;
    }
}

/// <summary>
/// Looks up the description once through the resource manager for the current culture, then keeps
/// it; a missing key yields null.
/// </summary>
public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
{
    private bool _init = true;

    public LocalizedDescriptionAttribute(string description) : base(description)
    {
    }

    public override string Description
    {
        get
        {
            if (_init)
            {
                DescriptionValue = Strings.GetResourceManager().GetString(base.Description, System.Threading.Thread.CurrentThread.CurrentCulture);
                _init = false;
            }
            return DescriptionValue;
        }
    }

}

/// <summary>
/// One row of the Mapeo table; the accessor names do not match the column names, so the reader
/// constructor and Save give the mapping.
/// </summary>
public sealed class PlayerRecord
{
    private int id;
    private int capa;
    private int anillo;
    private int anilloAbs;
    private int rayo;
    private int rayoAbs;
    private int numValido;
    private int numDeleted;
    private int numMaloSig;
    private int numMaloTim;
    private int numMaloAmb;
    private float signEstudiada;
    private int nCapaEstudiada;
    private int nAnilloEstudiada;
    private float timEstudiada;
    private int nPuntoEstudiado;
    private int nRayoEstudiado;
    private int nValidosEstudiado;
    private float distXEstudiada;
    private int uxEstudiada;
    private float distYEstudiada;
    private int uyEstudiada;

    public PlayerRecord()
    {
    }

    public PlayerRecord(System.Data.Common.DbDataReader reader)
    {

        Id(Convert.ToInt32(reader["codId"]));
        Distancia(Convert.ToInt32(reader["codCapa"]));
        Arma(Convert.ToInt32(reader["codAnillo"]));
        Municion(Convert.ToInt32(reader["codAnilloAbs"]));
        Propulsion(Convert.ToInt32(reader["codRayo"]));
        Optica(Convert.ToInt32(reader["codRayoAbs"]));
        Posicion(Convert.ToInt32(reader["numValido"]));
        Viento(Convert.ToInt32(reader["numDeleted"]));
        Temperatura(Convert.ToInt32(reader["numMaloSig"]));
        Luz(Convert.ToInt32(reader["numMaloTim"]));
        Tirador(Convert.ToInt32(reader["numMaloAmb"]));
        Vertical(Convert.ToSingle(reader["signEstudiada"]));
        DShot(Convert.ToInt32(reader["nCapaEstudiada"]));
        CodBlanco(Convert.ToInt32(reader["nAnilloEstudiada"]));
        Horizontal(Convert.ToSingle(reader["timEstudiada"]));
        IdJornada(Convert.ToInt32(reader["nPuntoEstudiado"]));
        Puntuacion(Convert.ToInt32(reader["nRayoEstudiado"]));
        Modalidad(Convert.ToInt32(reader["nValidosEstudiado"]));
        RadioDisparo(Convert.ToSingle(reader["distXEstudiada"]));
        ColorTirador(Convert.ToInt32(reader["uxEstudiada"]));
        Presion(Convert.ToInt32(reader["uyEstudiada"]));
        Desvio(Convert.ToSingle(reader["distYEstudiada"]));
    }

    /// <summary>
    /// Values are written as literals; float text has commas replaced by dots so a culture using a
    /// comma decimal separator still gives valid numbers. The id is left out of the insert.
    /// </summary>
    public void Save(System.Data.Common.DbConnection conBDD, System.Data.Common.DbTransaction transaccion)
    {
        System.Data.Common.DbCommand cmd = conBDD.CreateCommand();
        cmd.Transaction = transaccion;
        cmd.CommandText = "Insert Into Mapeo ("
        + "codCapa,"
        + "codAnillo,"
        + "codAnilloAbs,"
        + "codRayo,"
        + "codRayoAbs,"
        + "numValido,"
        + "numDeleted,"
        + "numMaloSig,"
        + "numMaloTim,"
        + "numMaloAmb,"
        + "signEstudiada,"
        + "nCapaEstudiada,"
        + "nAnilloEstudiada,"
        + "timEstudiada,"
        + "nPuntoEstudiado,"
        + "nRayoEstudiado,"
        + "nValidosEstudiado,"
        + "distXEstudiada,"
        + "uxEstudiada,"
        + "uyEstudiada,"
        + "distYEstudiada"
        + ") Values ("
        + Convert.ToString(Distancia()) + ","
        + Convert.ToString(Arma()) + ","
        + Convert.ToString(Municion()) + ","
        + Convert.ToString(Propulsion()) + ","
        + Convert.ToString(Optica()) + ","
        + Convert.ToString(Posicion()) + ","
        + Convert.ToString(Viento()) + ","
        + Convert.ToString(Temperatura()) + ","
        + Convert.ToString(Luz()) + ","
        + Convert.ToString(Tirador()) + ","
        + Convert.ToString(Vertical().ToString().Replace(',', '.')) + ","
        + Convert.ToString(DShot()) + ","
        + Convert.ToString(CodBlanco()) + ","
        + Convert.ToString(Horizontal().ToString().Replace(',', '.')) + ","
        + Convert.ToString(IdJornada()) + ","
        + Convert.ToString(Puntuacion()) + ","
        + Convert.ToString(Modalidad()) + ","
        + Convert.ToString(RadioDisparo().ToString().Replace(',', '.')) + ","
        + Convert.ToString(ColorTirador()) + ","
        + Convert.ToString(Presion()) + ","
        + Convert.ToString(Desvio().ToString().Replace(',', '.')) + ")";
        cmd.ExecuteNonQuery();
    }

    public int Id()
    {
        return id;
    }
    public void Id(int value)
    {
        id = value;
    }

    public int Distancia()
    {
        return capa;
    }
    public void Distancia(int value)
    {
        capa = value;
    }

    public int Arma()
    {
        return anillo;
    }
    public void Arma(int value)
    {
        anillo = value;
    }

    public int Municion()
    {
        return anilloAbs;
    }
    public void Municion(int value)
    {
        anilloAbs = value;
    }

    public int Propulsion()
    {
        return rayo;
    }
    public void Propulsion(int value)
    {
        rayo = value;
    }

    public int Optica()
    {
        return rayoAbs;
    }
    public void Optica(int value)
    {
        rayoAbs = value;
    }

    public int Posicion()
    {
        return numValido;
    }
    public void Posicion(int value)
    {
        numValido = value;
    }

    public int Viento()
    {
        return numDeleted;
    }
    public void Viento(int value)
    {
        numDeleted = value;
    }

    public int Temperatura()
    {
        return numMaloSig;
    }
    public void Temperatura(int value)
    {
        numMaloSig = value;
    }

    public int Luz()
    {
        return numMaloTim;
    }
    public void Luz(int value)
    {
        numMaloTim = value;
    }

    public int Tirador()
    {
        return numMaloAmb;
    }
    public void Tirador(int value)
    {
        numMaloAmb = value;
    }

    public float Vertical()
    {
        return signEstudiada;
    }
    public void Vertical(float value)
    {
        signEstudiada = value;
    }

    public int DShot()
    {
        return nCapaEstudiada;
    }
    public void DShot(int value)
    {
        nCapaEstudiada = value;
    }

    public int CodBlanco()
    {
        return nAnilloEstudiada;
    }
    public void CodBlanco(int value)
    {
        nAnilloEstudiada = value;
    }

    public float Horizontal()
    {
        return timEstudiada;
    }
    public void Horizontal(float value)
    {
        timEstudiada = value;
    }

    public int IdJornada()
    {
        return nPuntoEstudiado;
    }
    public void IdJornada(int value)
    {
        nPuntoEstudiado = value;
    }

    public int Puntuacion()
    {
        return nRayoEstudiado;
    }
    public void Puntuacion(int value)
    {
        nRayoEstudiado = value;
    }

    public int Modalidad()
    {
        return nValidosEstudiado;
    }
    public void Modalidad(int value)
    {
        nValidosEstudiado = value;
    }

    public float RadioDisparo()
    {
        return distXEstudiada;
    }
    public void RadioDisparo(float value)
    {
        distXEstudiada = value;
    }

    public int ColorTirador()
    {
        return uxEstudiada;
    }
    public void ColorTirador(int value)
    {
        uxEstudiada = value;
    }

    public int Presion()
    {
        return uyEstudiada;
    }
    public void Presion(int value)
    {
        uyEstudiada = value;
    }

    public float Desvio()
    {
        return distYEstudiada;
    }
    public void Desvio(float value)
    {
        distYEstudiada = value;
    }

}

/// <summary>
/// Same one-time resource lookup as the description attribute.
/// </summary>
public sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
{
    private bool _init = true;

    public LocalizedDisplayNameAttribute(string displayname) : base(displayname)
    {
    }

    public override string DisplayName
    {
        get
        {
            if (_init)
            {
                DisplayNameValue = Strings.GetResourceManager().GetString(base.DisplayName, System.Threading.Thread.CurrentThread.CurrentCulture);
                _init = false;
            }
            return DisplayNameValue;
        }
    }

}

public sealed class MatchRecord
{
    private int id;
    private int dia;
    private int mes;
    private int anio;
    private int trimestre;
    private int cuatrimestre;
    private int semestre;

    public MatchRecord()
    {
    }

    public MatchRecord(System.Data.Common.DbDataReader reader)
    {

        Id(Convert.ToInt32(reader["nPuntoEstudiado"]));
        Dia(Convert.ToInt32(reader["posx"]));
        Mes(Convert.ToInt32(reader["posy"]));
        Anio(Convert.ToInt32(reader["posz"]));
        Trimestre(Convert.ToInt32(reader["fItCapa"]));
        Cuatrimestre(Convert.ToInt32(reader["fItIde"]));
        Semestre(Convert.ToInt32(reader["fItAux"]));
    }

    public void Save(System.Data.Common.DbConnection conBDD, System.Data.Common.DbTransaction transaccion)
    {
        System.Data.Common.DbCommand cmd = conBDD.CreateCommand();
        cmd.Transaction = transaccion;
        cmd.CommandText = "Insert Into Mapeo_Valido ("
        + "X,"
        + "Y,"
        + "Z,"
        + "PosFisica,"
        + "IdComb,"
        + "Aux"
        + ") Values ("
        + Convert.ToString(Dia()) + ","
        + Convert.ToString(Mes()) + ","
        + Convert.ToString(Anio()) + ","
        + Convert.ToString(Trimestre()) + ","
        + Convert.ToString(Cuatrimestre()) + ","
        + Convert.ToString(Semestre()) + ")";
        cmd.ExecuteNonQuery();
        // After inserting, Id is set to the ID found for the same X, Y and Z.
        Id(FindId(Dia(), Mes(), Anio(), conBDD, transaccion));
    }

    /// <summary>
    /// Returns the ID of the first row matching the coordinates, or 0 when there is none or the
    /// query fails.
    /// </summary>
    public static int FindId(int dia, int mes, int anio, System.Data.Common.DbConnection conBDD, System.Data.Common.DbTransaction transaccion)
    {
        System.Data.Common.DbCommand cmd = conBDD.CreateCommand();
        cmd.Transaction = transaccion;
        cmd.CommandText = "Select ID from Mapeo_Valido where "
        + "X = " + dia + " and "
        + "Y = " + mes + " and "
        + "Z = " + anio;
        int ret;
        try
        {
            ret = Convert.ToInt32(cmd.ExecuteScalar());
        }
        catch
        {
            ret = 0;
        }

        return ret;
    }

    public int Id()
    {
        return id;
    }
    public void Id(int value)
    {
        id = value;
    }

    public int Dia()
    {
        return dia;
    }
    public void Dia(int value)
    {
        dia = value;
    }

    public int Mes()
    {
        return mes;
    }
    public void Mes(int value)
    {
        mes = value;
    }

    public int Anio()
    {
        return anio;
    }
    public void Anio(int value)
    {
        anio = value;
    }

    public int Trimestre()
    {
        return trimestre;
    }
    public void Trimestre(int value)
    {
        trimestre = value;
    }

    public int Cuatrimestre()
    {
        return cuatrimestre;
    }
    public void Cuatrimestre(int value)
    {
        cuatrimestre = value;
    }

    public int Semestre()
    {
        return semestre;
    }
    public void Semestre(int value)
    {
        semestre = value;
    }

}

public sealed class AngleResult
{
    private double seno;
    private double coseno;

    public AngleResult()
    {
    }

    public AngleResult(double seno, double coseno)
    {
        this.seno = seno;
        this.coseno = coseno;
    }

    public double Sine()
    {
        return seno;
    }
    public void Sine(double value)
    {
        seno = value;
    }

    public double Cosine()
    {
        return coseno;
    }
    public void Cosine(double value)
    {
        coseno = value;
    }

}

public sealed class Vector3D
{
    private double x;
    private double y;
    private double z;

    public Vector3D()
    {
    }

    public Vector3D(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3D(Vector3D p)
    {
        this.x = p.X();
        this.y = p.Y();
        this.z = p.Z();
    }

    public double X()
    {
        return x;
    }
    public void X(double value)
    {
        x = value;
    }

    public double Y()
    {
        return y;
    }
    public void Y(double value)
    {
        y = value;
    }

    public double Z()
    {
        return z;
    }
    public void Z(double value)
    {
        z = value;
    }

    public double Length()
    {
        // Each square and the result are rounded to 10 decimals, so tiny floating errors do not
        // change equality tests.
        return Math.Round(Math.Sqrt(Math.Round(x * x, 10) + Math.Round(y * y, 10) + Math.Round(z * z, 10)), 10);
    }

    public double LengthSquared()
    {
        return Math.Round(x * x, 10) + Math.Round(y * y, 10) + Math.Round(z * z, 10);
    }

    public static Vector3D operator -(Vector3D vector)
    {
        return new Vector3D(-vector.X(), -vector.Y(), -vector.Z());
    }

    public static Vector3D operator -(Vector3D v1, Vector3D v2)
    {
        return new Vector3D(v1.X() - v2.X(), v1.Y() - v2.Y(), v1.Z() - v2.Z());
    }

    public static Vector3D operator +(Vector3D v1, Vector3D v2)
    {
        return new Vector3D(v1.X() + v2.X(), v1.Y() + v2.Y(), v1.Z() + v2.Z());
    }

    public static Vector3D operator *(double lambda, Vector3D v)
    {
        return new Vector3D(Math.Round(v.X() * lambda, 10), Math.Round(v.Y() * lambda, 10), Math.Round(v.Z() * lambda, 10));
    }

    public static double operator *(Vector3D v1, Vector3D v2)
    {
        return Math.Round(v1.X() * v2.X(), 10) + Math.Round(v1.Y() * v2.Y(), 10) + Math.Round(v1.Z() * v2.Z(), 10);
    }

    public static Vector3D operator /(Vector3D v1, double lambda)
    {
        return new Vector3D(Math.Round(v1.X() / lambda, 10), Math.Round(v1.Y() / lambda, 10), Math.Round(v1.Z() / lambda, 10));
    }

    /// <summary>
    /// Cross product.
    /// </summary>
    public static Vector3D operator ^(Vector3D v1, Vector3D v2)
    {
        return new Vector3D(Math.Round(v1.Y() * v2.Z(), 10) - Math.Round(v1.Z() * v2.Y(), 10),
            Math.Round(v1.Z() * v2.X(), 10) - Math.Round(v1.X() * v2.Z(), 10),
            Math.Round(v1.X() * v2.Y(), 10) - Math.Round(v1.Y() * v2.X(), 10));
    }

    /// <summary>
    /// The sine comes from 1 - cos² and is never negative, so the sign of the angle is lost; a
    /// zero-length vector gives a NaN cosine.
    /// </summary>
    public static AngleResult AngleBetween(Vector3D v1, Vector3D v2)
    {
        AngleResult p = new AngleResult();
        p.Cosine(Math.Round(v1 * v2 / Math.Round(v1.Length() * v2.Length(), 10), 10));
        p.Sine(Math.Round(Math.Sqrt(1 - Math.Round(p.Cosine() * p.Cosine(), 10)), 10));
        return p;
    }

    /// <summary>
    /// Eliminates coefficients between column pairs to reach a triangular form, then
    /// back-substitutes; columns hold the equations, row 3 holds the constants.
    /// </summary>
    public static Vector3D SolveLinearSystem(Vector3D r1, Vector3D r2, Vector3D r3, double indep1, double indep2, double indep3)
    {

        double[,] arrayCramer = new double[4, 3];
        arrayCramer[0, 0] = r1.X();
        arrayCramer[1, 0] = r1.Y();
        arrayCramer[2, 0] = r1.Z();
        arrayCramer[3, 0] = indep1;
        arrayCramer[0, 1] = r2.X();
        arrayCramer[1, 1] = r2.Y();
        arrayCramer[2, 1] = r2.Z();
        arrayCramer[3, 1] = indep2;
        arrayCramer[0, 2] = r3.X();
        arrayCramer[1, 2] = r3.Y();
        arrayCramer[2, 2] = r3.Z();
        arrayCramer[3, 2] = indep3;
        double demonominadorAct = arrayCramer[0, 2];
        double demonominadorPrev = arrayCramer[0, 1];
        // A zero pivot with a non-zero coefficient below it swaps the two equations, which leaves
        // nothing to eliminate; elimination runs only when both coefficients are non-zero.
        IntercambiaSiPivoteCero(arrayCramer, 1, 2, 0);
        if (demonominadorAct != 0 && demonominadorPrev != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 1] = Math.Round(arrayCramer[i, 1] * demonominadorAct, 10);
                arrayCramer[i, 2] = Math.Round(arrayCramer[i, 2] * demonominadorPrev, 10);
            }

            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 2] -= arrayCramer[i, 1];
            }
        }

        demonominadorAct = arrayCramer[0, 1];
        demonominadorPrev = arrayCramer[0, 0];
        IntercambiaSiPivoteCero(arrayCramer, 0, 1, 0);
        if (demonominadorAct != 0 && demonominadorPrev != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 0] = Math.Round(arrayCramer[i, 0] * demonominadorAct, 10);
                arrayCramer[i, 1] = Math.Round(arrayCramer[i, 1] * demonominadorPrev, 10);
            }

            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 1] -= arrayCramer[i, 0];
            }
        }

        demonominadorAct = arrayCramer[1, 2];
        demonominadorPrev = arrayCramer[1, 1];
        IntercambiaSiPivoteCero(arrayCramer, 1, 2, 1);
        if (demonominadorAct != 0 && demonominadorPrev != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 1] = Math.Round(arrayCramer[i, 1] * demonominadorAct, 10);
                arrayCramer[i, 2] = Math.Round(arrayCramer[i, 2] * demonominadorPrev, 10);
            }

            for (int i = 0; i < 4; i++)
            {
                arrayCramer[i, 2] -= arrayCramer[i, 1];
            }
        }

        Vector3D resultado = new Vector3D();
        // A zero pivot yields 0 for that unknown instead of dividing by zero.
        if (arrayCramer[2, 2] == 0)
        {
            resultado.Z(0);
        }
        else
        {
            resultado.Z(Math.Round(arrayCramer[3, 2] / arrayCramer[2, 2], 10));
        }

        if (arrayCramer[1, 1] == 0)
        {
            resultado.Y(0);
        }
        else
        {
            resultado.Y(Math.Round((arrayCramer[3, 1] - Math.Round(resultado.Z() * arrayCramer[2, 1], 10)) / arrayCramer[1, 1], 10));
        }

        if (arrayCramer[0, 0] == 0)
        {
            resultado.X(0);
        }
        else
        {
            resultado.X(Math.Round((arrayCramer[3, 0] - Math.Round(resultado.Y() * arrayCramer[1, 0], 10)
                - Math.Round(resultado.Z() * arrayCramer[2, 0], 10)) / arrayCramer[0, 0], 10));
        }

        return resultado;
    }

    /// <summary>
    /// Swaps equations (columns) a and b when a's coefficient in row fila is zero and b's is not.
    /// </summary>
    private static void IntercambiaSiPivoteCero(double[,] m, int a, int b, int fila)
    {
        if (m[fila, a] == 0 && m[fila, b] != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                double t = m[i, a];
                m[i, a] = m[i, b];
                m[i, b] = t;
            }
        }
    }

    public double DistanceTo(Vector3D p)
    {
        return Math.Round(Math.Sqrt(Math.Round((x - p.X()) * (x - p.X()), 10)
            + Math.Round((y - p.Y()) * (y - p.Y()), 10)
            + Math.Round((z - p.Z()) * (z - p.Z()), 10)), 10);
    }

}

/// <summary>
/// One row of the ValoresCamara table; accessor names differ from the column names, as the reader
/// constructor shows.
/// </summary>
public sealed class LayoutRecord
{
    private int id;
    private float distanciaMaxima;
    private float distanciaMinima;
    private float distanciaMedia;
    private float radio;
    private int codBlanco;
    private int dShot;
    private int tirador;
    private float centroX;
    private float centroY;

    public LayoutRecord()
    {
    }

    public LayoutRecord(System.Data.Common.DbDataReader reader)
    {

        Id(Convert.ToInt32(reader["ID_ValoresCamara"]));
        DistanciaMaxima(Convert.ToSingle(reader["maxThreshold"]));
        DistanciaMinima(Convert.ToSingle(reader["openingThreashold"]));
        DistanciaMedia(Convert.ToSingle(reader["thresholdDif"]));
        Radio(Convert.ToSingle(reader["srchMaxWindow"]));
        CodBlanco(Convert.ToInt32(reader["nAnilloEstudiada"]));
        DShot(Convert.ToInt32(reader["nCapaEstudiada"]));
        Tirador(Convert.ToInt32(reader["numMaloAmb"]));
        CentroX(Convert.ToSingle(reader["PixelPerPolygon"]));
        CentroY(Convert.ToSingle(reader["PolygonReductionRate"]));
    }

    /// <summary>
    /// Floats are written with dots as decimal separators; the id is not inserted.
    /// </summary>
    public void Save(System.Data.Common.DbConnection conBDD, System.Data.Common.DbTransaction transaccion)
    {
        System.Data.Common.DbCommand cmd = conBDD.CreateCommand();
        cmd.Transaction = transaccion;
        cmd.CommandText = "Insert Into ValoresCamara ("
        + "maxThreshold,"
        + "openingThreashold,"
        + "thresholdDif,"
        + "srchMaxWindow,"
        + "nAnilloEstudiada,"
        + "nCapaEstudiada,"
        + "numMaloAmb,"
        + "PixelPerPolygon,"
        + "PolygonReductionRate"
        + ") Values ("
        + Convert.ToString(DistanciaMaxima().ToString().Replace(',', '.')) + ","
        + Convert.ToString(DistanciaMinima().ToString().Replace(',', '.')) + ","
        + Convert.ToString(DistanciaMedia().ToString().Replace(',', '.')) + ","
        + Convert.ToString(Radio().ToString().Replace(',', '.')) + ","
        + Convert.ToString(CodBlanco()) + ","
        + Convert.ToString(DShot()) + ","
        + Convert.ToString(Tirador()) + ","
        + Convert.ToString(CentroX().ToString().Replace(',', '.')) + ","
        + Convert.ToString(CentroY().ToString().Replace(',', '.')) + ")";
        cmd.ExecuteNonQuery();
    }

    public int Id()
    {
        return id;
    }
    public void Id(int value)
    {
        id = value;
    }

    public float DistanciaMaxima()
    {
        return distanciaMaxima;
    }
    public void DistanciaMaxima(float value)
    {
        distanciaMaxima = value;
    }

    public float DistanciaMinima()
    {
        return distanciaMinima;
    }
    public void DistanciaMinima(float value)
    {
        distanciaMinima = value;
    }

    public float DistanciaMedia()
    {
        return distanciaMedia;
    }
    public void DistanciaMedia(float value)
    {
        distanciaMedia = value;
    }

    public float Radio()
    {
        return radio;
    }
    public void Radio(float value)
    {
        radio = value;
    }

    public int CodBlanco()
    {
        return codBlanco;
    }
    public void CodBlanco(int value)
    {
        codBlanco = value;
    }

    public int DShot()
    {
        return dShot;
    }
    public void DShot(int value)
    {
        dShot = value;
    }

    public int Tirador()
    {
        return tirador;
    }
    public void Tirador(int value)
    {
        tirador = value;
    }

    public float CentroX()
    {
        return centroX;
    }
    public void CentroX(float value)
    {
        centroX = value;
    }

    public float CentroY()
    {
        return centroY;
    }
    public void CentroY(float value)
    {
        centroY = value;
    }

}
