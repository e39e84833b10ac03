/*
 * Declares an interface that exposes a settable shared database connection.
 */
using System.Data.Common;

namespace E_Sniper.AddOns.Interfaces
{
    public interface IConnectionProvider
    {
        DbConnection Connection {get; set;}
    }
}
