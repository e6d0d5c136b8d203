using DotSpatial.Projections;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public static class GeoProcessing
{
	/// <summary>
	/// Example: scaleKm 1 at latitude 60 adds about 0.009 degrees of latitude and 1/(111.32×0.5) ≈
	/// 0.018 degrees of longitude. Near the poles the cosine approaches zero and the longitude
	/// padding grows without limit.
	/// </summary>
	public static (double top, double bottom, double left, double right) ScaleRectangle(double top, double bottom,
		double left, double right, double scaleKm)
	{
		// adds distance to all sides of the rectangle based on the desired kmboundary
		// latitude delta in degrees
		double latDeltaScale = scaleKm * 0.008983111749910169;
		// latitude at the center of our bounding box
		double centerLat = (top + bottom) / 2;
		// delta in degrees longitude
		double lonDeltaScale = scaleKm / (111.32 * Math.Cos(centerLat * Math.PI / 180));
		double topScale = top + latDeltaScale;
		double bottomScale = bottom - latDeltaScale;
		double leftScale = left - lonDeltaScale;
		double rightScale = right + lonDeltaScale;
		return (top: topScale, bottom: bottomScale, left: leftScale, right: rightScale);
	}

	public static string GetBoundString(double top, double bottom, double right, double left)
	{
		// Uses the invariant number format, so the comma-separated output can be split back
		// correctly in any culture.
		return string.Join(",", new[]
			{ Math.Round(top, 4).ToString(CultureInfo.InvariantCulture), Math.Round(bottom, 4).ToString(CultureInfo.InvariantCulture), Math.Round(right, 4).ToString(CultureInfo.InvariantCulture), Math.Round(left, 4).ToString(CultureInfo.InvariantCulture) });
	}

	public static void GetBounds(string boundStr, out double top, out double bottom, out double right,
		out double left)
	{
		var values = boundStr.Split(',').ToList();
		// Convert.ToSingle narrows each value to float, which keeps only about 7 significant
		// digits.
		top = Convert.ToSingle(values[0], CultureInfo.InvariantCulture);
		bottom = Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
		right = Convert.ToSingle(values[2], CultureInfo.InvariantCulture);
		left = Convert.ToSingle(values[3], CultureInfo.InvariantCulture);
	}
}
