/*
 * Declares an empty class in the add-on web namespace.
 */
namespace E_Sniper.AddOns.Web
{
    public class WebAddOnEntry
    {
    }
}
