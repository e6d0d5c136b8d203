using Grasshopper.Kernel;

namespace Prisarix2.Grasshopper;

public class Prisarix2_GrasshopperInfo : GH_AssemblyInfo
{
    public override string Name => "Prisarix2";

    //Return a 24x24 pixel bitmap to represent this GHA library.
    public override Bitmap Icon => null!;

    //Return a short string describing the purpose of this GHA library.
    public override string Description => "";

    /// <summary>
    /// Grasshopper identifies the library by this Id, so it must stay fixed.
    /// </summary>
    public override Guid Id => new("0c479eb4-0731-4a2a-9577-ccd77bf5e79c");

    //Return a string identifying you or your company.
    public override string AuthorName => "J.Doe, R.Roe";

    //Return a string representing your preferred contact details.
    public override string AuthorContact => "";

    /// <summary>
    /// Taken from PrisarixDefault so the version is defined in one place.
    /// </summary>
    public override string AssemblyVersion => Prisarix.Grasshopper.PrisarixDefault.VersionNumber;
}
