using System.Windows.Media;

namespace ObroRia.App.Resources
{
    /// <summary>
    /// Vector icons the XAML draws with Path.Data. Plain shapes stand in for the product's art.
    /// </summary>
    public static class Icons
    {
        public static readonly Geometry Delete = Freeze(Geometry.Parse("M0,0 L10,10 M10,0 L0,10"));

        public static readonly Geometry ArrowDownAngle = Freeze(Geometry.Parse("M0,0 L5,5 L10,0"));

        private static Geometry Freeze(Geometry geometry)
        {
            geometry.Freeze();
            return geometry;
        }
    }
}
