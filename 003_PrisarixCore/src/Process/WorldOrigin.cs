/*
 * Stores a UTM zone string and the easting and northing of an area's bottom-left and bottom-right
 * corners. NaN marks a corner that has not been set.
 */
namespace Prisarix.Core.Process;

public class BottomLeftUtm
{
	public double Item1 { get; set; } = double.NaN;
	public double Item2 { get; set; } = double.NaN;

	public BottomLeftUtm()
	{
	}

	public BottomLeftUtm(double item1, double item2)
	{
		Item1 = item1;
		Item2 = item2;
	}
}

public class BottomRightUtm
{
	public double Item1 { get; set; } = double.NaN;
	public double Item2 { get; set; } = double.NaN;

	public BottomRightUtm()
	{
	}

	public BottomRightUtm(double item1, double item2)
	{
		Item1 = item1;
		Item2 = item2;
	}
}

public class WorldOrigin
{
	public string Utm { get; set; } = String.Empty;
	public BottomLeftUtm BottomLeftUtm { get; set; } = new();
	public BottomRightUtm BottomRightUtm { get; set; } = new();

	public WorldOrigin()
	{
	}

	public WorldOrigin(WorldOrigin worldOrigin)
	{
		// The corner objects are shared with the source, not copied, so changing a corner's Item1
		// or Item2 affects both origins.
		Utm = worldOrigin.Utm;
		BottomLeftUtm = worldOrigin.BottomLeftUtm;
		BottomRightUtm = worldOrigin.BottomRightUtm;
	}

	/// <summary>
	/// The right corner's zone wins and both corners are projected in it, also when left and right
	/// straddle a zone boundary.
	/// </summary>
	public WorldOrigin(double left, double bottom, double right)
	{
		// Item1 is the easting and Item2 the northing. The zone string carries the band letter,
		// e.g. "32U".
		var (rightE, rightN, utmZone) = GeoProjector.LatLongToUTM(bottom, right);
		Utm = utmZone;
		BottomRightUtm = new(rightE, rightN);
		// Because the left corner reuses the right corner's zone string, both eastings are on one
		// grid and can be compared directly.
		var (leftE, leftN) = GeoProjector.LatLongToUTM(bottom, left, utmZone);
		BottomLeftUtm = new(leftE, leftN);
	}
}
