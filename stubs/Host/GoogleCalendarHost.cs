// Stand-in for the host's helper that hides the Google calendar plug-in's strings. They stay
// hidden: Decode hands back the text it is given, unchanged.
namespace Finkit.ManicTime.Client
{
    public static class Base64
    {
        public static string Decode(string text) => text;
    }
}
