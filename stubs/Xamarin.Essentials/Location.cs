// Stands in for Xamarin.Essentials Location.CalculateDistance (great-circle distance) and the Permissions class name.
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public static class Location
    {
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(latitudeEnd - latitudeStart) / 2), 2)
                + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Pow(Math.Sin(Rad(longitudeEnd - longitudeStart) / 2), 2);
            var km = 6371 * 2 * Math.Asin(Math.Sqrt(a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }

    /// <summary>Only named by a using static directive.</summary>
    public static class Permissions { }
}
