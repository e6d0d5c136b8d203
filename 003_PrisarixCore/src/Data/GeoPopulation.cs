
/*
 * Holds a raw person record and a recoded person whose fields are small category numbers;
 * ToPrisarixPerson is the only link between the two, mapping each raw field on its own by
 * thresholds or code lists.
 */
namespace Prisarix.Core.Data;

/// <summary>
/// Holds one census person record using its raw field codes; ToPrisarixPerson recodes them into the
/// model's categories.
/// </summary>
public class PUMS_Person
{
    public int AGEP { get; set; }
    public int NP { get; set; }
    public int SCHL { get; set; }
    public int VEH { get; set; }
    public int HUPAC { get; set; }
    public string OCCP { get; set; }
    public int FSCHLP { get; set; }

    public PUMS_Person(int age, int np, int schl, int veh, int hupac, string occp, int fschlp)
    {
        AGEP = age;
        NP = np;
        SCHL = schl;
        VEH = veh;
        HUPAC = hupac;
        OCCP = occp;
        FSCHLP = fschlp;
    }

    /// <summary>
    /// Example: AGEP 30, NP 5, SCHL 22, VEH 2, HUPAC 4 give AGE 2, HHSIZE 1, EDUC 1, HHVEHCNT 1,
    /// HHCHILD 0. HHSIZE is 0 for up to 2 people, 1 for 3 to 7 and 2 for 8 or more; VEH -1 or 0 and
    /// HUPAC 0 or 4 map to 0, any other value to 1.
    /// </summary>
    public PrisarixPerson ToPrisarixPerson()
    {
        // AGE bucket
        PrisarixPerson p = new PrisarixPerson();
        if (AGEP <= 17)
        {
            p.AGE = 0;
        }
        else if (AGEP <= 24)
        {
            p.AGE = 1;
        }
        else if (AGEP <= 64)
        {
            p.AGE = 2;
        }
        else
        {
            p.AGE = 3;
        }

        // HHSIZE bucket
        if (NP <= 2)
        {
            p.HHSIZE = 0;
        }
        else if (NP <= 7)
        {
            p.HHSIZE = 1;
        }
        else
        {
            p.HHSIZE = 2;
        }

        // EDUC: SCHL codes 21-24 => 1, else 0
        p.EDUC = new[] { 21, 22, 23, 24 }.Contains(SCHL) ? 1 : 0;

        // VEH (no vehicle => 0, else 1)
        if (VEH == -1 || VEH == 0)
        {
            p.HHVEHCNT = 0;
        }
        else
        {
            p.HHVEHCNT = 1;
        }

        // HHCHILD
        if (HUPAC == 0 || HUPAC == 4)
        {
            p.HHCHILD = 0;
        }
        else
        {
            p.HHCHILD = 1;
        }

        // OCCAT
        if (OCCP == "N/A")
        {
            p.OCCAT = 0;
        }
        else if (OCCP == "HLS" || OCCP == "PRT" || OCCP == "EAT" || OCCP == "PRS" || OCCP == "SAL")
        {
            p.OCCAT = 1;
        }
        else if (OCCP == "BUS" || OCCP == "FIN" || OCCP == "OFF" || OCCP == "CMS" || OCCP == "LGL")
        {
            p.OCCAT = 2;
        }
        else if (OCCP == "CLN" || OCCP == "FFF" || OCCP == "CON" || OCCP == "EXT" || OCCP == "RPR" || OCCP == "PRD" || OCCP == "TRN")
        {
            p.OCCAT = 3;
        }
        else if (OCCP == "MGR" || OCCP == "CMM" || OCCP == "ENG" || OCCP == "SCI" || OCCP == "EDU" || OCCP == "MED")
        {
            p.OCCAT = 4;
        }

        // The OCCAT steps run in order, so later ones override earlier ones: FSCHLP 1 sets 5
        // whatever the occupation code, and MIL, ENT or Une then set 6 even over that. OCCP
        // compares are exact and case-sensitive; an unlisted code leaves OCCAT at 0, like N/A.
        if (FSCHLP == 1)
        {
            p.OCCAT = 5;
        }

        if (OCCP == "MIL" || OCCP == "ENT" || OCCP == "Une")
        {
            p.OCCAT = 6;
        }

        return p;
    }
}

public class PrisarixPerson
{
    public int HHSIZE { get; set; }
    public int AGE { get; set; }
    public int EDUC { get; set; }
    public int HHVEHCNT { get; set; }
    public int HHCHILD { get; set; }
    public int OCCAT { get; set; }

    /// <summary>
    /// Leaves every category at 0; ToPrisarixPerson fills the fields after construction.
    /// </summary>
    public PrisarixPerson()
    {

    }

    public PrisarixPerson(int hhsize, int age, int educ, int veh, int hhchild, int occat)
    {
        HHSIZE = hhsize;
        AGE = age;
        EDUC = educ;
        HHVEHCNT = veh;
        HHCHILD = hhchild;
        OCCAT = occat;
    }
}
