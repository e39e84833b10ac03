using System;
using System.Data.Common;

/// <summary>
/// A shooting card of the TarjetasTiro table: the optional values it sets for a shot. A column
/// left NULL, or a card that does not exist, leaves that value unset.
/// </summary>
public sealed class ShooterRecord
{
    private int? arma;
    private int? distancia;
    private int? luz;
    private int? municion;
    private int? optica;
    private int? posicion;
    private int? propulsion;
    private int? presion;
    private int? temperatura;
    private int? viento;

    public ShooterRecord(int codigo, DbConnection conexion)
    {
        DbCommand cmd = conexion.CreateCommand();
        cmd.CommandText = "SELECT Arma, Distancia, Luz, Municion, Optica, Posicion, Propulsion, Presion, Temperatura, Viento FROM TarjetasTiro WHERE CodTarjeta = @codigo";
        DbParameter parametro = cmd.CreateParameter();
        parametro.ParameterName = "@codigo";
        parametro.Value = codigo;
        cmd.Parameters.Add(parametro);
        using (DbDataReader reader = cmd.ExecuteReader())
        {
            if (reader.Read())
            {
                arma = Leer(reader, "Arma");
                distancia = Leer(reader, "Distancia");
                luz = Leer(reader, "Luz");
                municion = Leer(reader, "Municion");
                optica = Leer(reader, "Optica");
                posicion = Leer(reader, "Posicion");
                propulsion = Leer(reader, "Propulsion");
                presion = Leer(reader, "Presion");
                temperatura = Leer(reader, "Temperatura");
                viento = Leer(reader, "Viento");
            }
        }
    }

    private static int? Leer(DbDataReader reader, string columna)
    {
        object valor = reader[columna];
        if (valor == null || valor is DBNull)
        {
            return null;
        }
        return Convert.ToInt32(valor);
    }

    public int? Arma() { return arma; }
    public int? Distancia() { return distancia; }
    public int? Luz() { return luz; }
    public int? Municion() { return municion; }
    public int? Optica() { return optica; }
    public int? Posicion() { return posicion; }
    public int? Propulsion() { return propulsion; }
    public int? Presion() { return presion; }
    public int? Temperatura() { return temperatura; }
    public int? Viento() { return viento; }
}
