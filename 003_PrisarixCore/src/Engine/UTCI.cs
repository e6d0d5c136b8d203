/*
 * Computes an hourly thermal-comfort index for a year of weather. Run walks 8760 hours and calls
 * GetMRT2, which turns air temperature, humidity, radiation and sun elevation into a mean radiant
 * temperature. Run then passes that temperature, together with air temperature, humidity and wind,
 * to GetUTCI2, which evaluates a fixed polynomial using vapour pressure from CalcPa2. Nothing is
 * stored between calls, and every value travels through arguments and return values. GetMRT2 has
 * to run first, because its first result is GetUTCI2's last argument.
 */
using System;
namespace Prisarix.Core.Engine {
	public class UTCI {
		/// <summary>
		/// Returns the 8760 hourly values.
		/// </summary>
		public static double[] Run(Weather w){

			// With windMin true, every hour uses a wind speed of 0 instead of w.WindSpeed, so
			// every va term of the polynomial drops out.
			bool windMin =true;
			// With radOff true, direct normal radiation is taken as 0. GetMRT2's direct short-wave
			// term and the I·sin(Sh) reflected part are then 0, and only diffuse radiation lifts
			// the result above the long-wave temperature.
			bool radOff = true;

			double[] result = new double[8760];

			// The loop reads index 0 to 8759 of each Weather series it touches, so each of them
			// must hold at least 8760 entries.
			for (int i = 0; i < 8760; i++) {
				double Tair = w.DryBulbTemp[i];
				double Rh = w.RelativeHumidity[i];
				double Wsp =(windMin)?0:w.WindSpeed[i];
				double D=w.DiffuseHorizontalRadiation[i];
				double I=(radOff)?0:w.DirectNormalRadiation[i];
				double Sh=w.SolarElevation[i];
				// W and H feed GetMRT2's sky view factor, atan(15/29) ≈ 27.35 degrees times 0.0056
				// ≈ 0.153, leaving about 0.847 for the surrounding surfaces.
				double W=30;
				double H=30;
				// ab scales every short-wave term in GetMRT2. Gr weights the (D + I·sin Sh) part
				// of the diffuse-and-reflected term.
				double ab=0.5;
				double Gr=0.2;
				// Surrounding surfaces are set to air temperature. At 20 °C and 50 % humidity, the
				// long-wave temperature then comes to about 290.5 K (17.5 °C), a bit below the
				// air, because the 0.153 sky share sees a sky of about 275.3 K.
				double Tc = w.DryBulbTemp[i];
				// Only element 0, the full mean radiant temperature, is used. The 0.95 is the body
				// emissivity Eb.
				double mrt=GetMRT2(Tair,Rh,D,I,Sh,Tc,W,H,ab,Gr,0.95)[0];
				// Math.Round to one decimal rounds midpoints to even, so 21.25 becomes 21.2.
				result[i]=Math.Round(GetUTCI2(Tair,Rh,Wsp,D,I,Sh,W,H,ab,Gr,mrt),1);
			}
			return result;
		}

		/// <summary>
		/// Returns TaC plus an offset polynomial. The result depends on TaC, on Wsp (as va), on RH
		/// (through CalcPa2) and on mrt (through the difference D_Tmrt).
		/// </summary>
		public static double GetUTCI2(double TaC,double RH,double Wsp,double DifHRad,double DirNRad,double Sunh,double Wst,double Hst,double BodyA,double GrRef, double mrt)
		{
			double va= Wsp;
			// ehPa is whatever CalcPa2 returns, exp(E1)·RH/100 divided by 1000. Every ehPa term
			// below is evaluated on that scale.
			double ehPa= CalcPa2(TaC, RH);
			// D_Tmrt is how far the mean radiant temperature lies above the air. If radiation
			// lifts mrt from 20 to 22.2 °C, it is 2.2.
			double D_Tmrt=mrt-TaC;
			double UTCI_approx = 0.0;
			// Each term is a coefficient times powers of TaC, va, D_Tmrt and ehPa whose exponents
			// add up to at most six. With all four at 0, only the constant remains and the result
			// is 0.607562052. The terms use repeated multiplication, so regrouping them can change
			// the last bits.
			UTCI_approx = TaC + 
				(0.607562052) + 
				(-0.0227712343) * TaC + 
				(8.06470249E-04) * TaC * TaC + 
				(-1.54271372E-04) * TaC * TaC * TaC + 
				(-3.24651735E-06) * TaC * TaC * TaC * TaC + 
				(7.32602852E-08) * TaC * TaC * TaC * TaC * TaC + 
				(1.35959073E-09) * TaC * TaC * TaC * TaC * TaC * TaC + 
				(-2.2583652) * va + 
				(0.0880326035) * TaC * va + 
				(0.00216844454) * TaC * TaC * va + 
				(-1.53347087E-05) * TaC * TaC * TaC * va + 
				(-5.72983704E-07) * TaC * TaC * TaC * TaC * va + 
				(-2.55090145E-09) * TaC * TaC * TaC * TaC * TaC * va + 
				(-0.751269505) * va * va + 
				(-0.00408350271) * TaC * va * va + 
				(-5.21670675E-05) * TaC * TaC * va * va + 
				(1.94544667E-06) * TaC * TaC * TaC * va * va + 
				(1.14099531E-08) * TaC * TaC * TaC * TaC * va * va + 
				(0.158137256) * va * va * va + 
				(-6.57263143E-05) * TaC * va * va * va + 
				(2.22697524E-07) * TaC * TaC * va * va * va + 
				(-4.16117031E-08) * TaC * TaC * TaC * va * va * va + 
				(-0.0127762753) * va * va * va * va + 
				(9.66891875E-06) * TaC * va * va * va * va + 
				(2.52785852E-09) * TaC * TaC * va * va * va * va + 
				(4.56306672E-04) * va * va * va * va * va + 
				(-1.74202546E-07) * TaC * va * va * va * va * va + 
				(-5.91491269E-06) * va * va * va * va * va * va + 
				(0.398374029) * D_Tmrt + 
				(1.83945314E-04) * TaC * D_Tmrt + 
				(-1.73754510E-04) * TaC * TaC * D_Tmrt + 
				(-7.60781159E-07) * TaC * TaC * TaC * D_Tmrt + 
				(3.77830287E-08) * TaC * TaC * TaC * TaC * D_Tmrt + 
				(5.43079673E-10) * TaC * TaC * TaC * TaC * TaC * D_Tmrt + 
				(-0.0200518269) * va * D_Tmrt + 
				(8.92859837E-04) * TaC * va * D_Tmrt + 
				(3.45433048E-06) * TaC * TaC * va * D_Tmrt + 
				(-3.77925774E-07) * TaC * TaC * TaC * va * D_Tmrt + 
				(-1.69699377E-09) * TaC * TaC * TaC * TaC * va * D_Tmrt + 
				(1.69992415E-04) * va * va * D_Tmrt + 
				(-4.99204314E-05) * TaC * va * va * D_Tmrt + 
				(2.47417178E-07) * TaC * TaC * va * va * D_Tmrt + 
				(1.07596466E-08) * TaC * TaC * TaC * va * va * D_Tmrt + 
				(8.49242932E-05) * va * va * va * D_Tmrt + 
				(1.35191328E-06) * TaC * va * va * va * D_Tmrt + 
				(-6.21531254E-09) * TaC * TaC * va * va * va * D_Tmrt + 
				(-4.99410301E-06) * va * va * va * va * D_Tmrt + 
				(-1.89489258E-08) * TaC * va * va * va * va * D_Tmrt + 
				(8.15300114E-08) * va * va * va * va * va * D_Tmrt + 
				(7.55043090E-04) * D_Tmrt * D_Tmrt + 
				(-5.65095215E-05) * TaC * D_Tmrt * D_Tmrt + 
				(-4.52166564E-07) * TaC * TaC * D_Tmrt * D_Tmrt + 
				(2.46688878E-08) * TaC * TaC * TaC * D_Tmrt * D_Tmrt + 
				(2.42674348E-10) * TaC * TaC * TaC * TaC * D_Tmrt * D_Tmrt + 
				(1.54547250E-04) * va * D_Tmrt * D_Tmrt + 
				(5.24110970E-06) * TaC * va * D_Tmrt * D_Tmrt + 
				(-8.75874982E-08) * TaC * TaC * va * D_Tmrt * D_Tmrt + 
				(-1.50743064E-09) * TaC * TaC * TaC * va * D_Tmrt * D_Tmrt + 
				(-1.56236307E-05) * va * va * D_Tmrt * D_Tmrt + 
				(-1.33895614E-07) * TaC * va * va * D_Tmrt * D_Tmrt + 
				(2.49709824E-09) * TaC * TaC * va * va * D_Tmrt * D_Tmrt + 
				(6.51711721E-07) * va * va * va * D_Tmrt * D_Tmrt + 
				(1.94960053E-09) * TaC * va * va * va * D_Tmrt * D_Tmrt + 
				(-1.00361113E-08) * va * va * va * va * D_Tmrt * D_Tmrt + 
				(-1.21206673E-05) * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-2.18203660E-07) * TaC * D_Tmrt * D_Tmrt * D_Tmrt + 
				(7.51269482E-09) * TaC * TaC * D_Tmrt * D_Tmrt * D_Tmrt + 
				(9.79063848E-11) * TaC * TaC * TaC * D_Tmrt * D_Tmrt * D_Tmrt + 
				(1.25006734E-06) * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-1.81584736E-09) * TaC * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-3.52197671E-10) * TaC * TaC * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-3.36514630E-08) * va * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(1.35908359E-10) * TaC * va * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(4.17032620E-10) * va * va * va * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-1.30369025E-09) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(4.13908461E-10) * TaC * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(9.22652254E-12) * TaC * TaC * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-5.08220384E-09) * va * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-2.24730961E-11) * TaC * va * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(1.17139133E-10) * va * va * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(6.62154879E-10) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(4.03863260E-13) * TaC * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(1.95087203E-12) * va * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(-4.73602469E-12) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt + 
				(5.12733497) * ehPa + 
				(-0.312788561) * TaC * ehPa + 
				(-0.0196701861) * TaC * TaC * ehPa + 
				(9.99690870E-04) * TaC * TaC * TaC * ehPa + 
				(9.51738512E-06) * TaC * TaC * TaC * TaC * ehPa + 
				(-4.66426341E-07) * TaC * TaC * TaC * TaC * TaC * ehPa + 
				(0.548050612) * va * ehPa + 
				(-0.00330552823) * TaC * va * ehPa + 
				(-0.00164119440) * TaC * TaC * va * ehPa + 
				(-5.16670694E-06) * TaC * TaC * TaC * va * ehPa + 
				(9.52692432E-07) * TaC * TaC * TaC * TaC * va * ehPa + 
				(-0.0429223622) * va * va * ehPa + 
				(0.00500845667) * TaC * va * va * ehPa + 
				(1.00601257E-06) * TaC * TaC * va * va * ehPa + 
				(-1.81748644E-06) * TaC * TaC * TaC * va * va * ehPa + 
				(-1.25813502E-03) * va * va * va * ehPa + 
				(-1.79330391E-04) * TaC * va * va * va * ehPa + 
				(2.34994441E-06) * TaC * TaC * va * va * va * ehPa + 
				(1.29735808E-04) * va * va * va * va * ehPa + 
				(1.29064870E-06) * TaC * va * va * va * va * ehPa + 
				(-2.28558686E-06) * va * va * va * va * va * ehPa + 
				(-0.0369476348) * D_Tmrt * ehPa + 
				(0.00162325322) * TaC * D_Tmrt * ehPa + 
				(-3.14279680E-05) * TaC * TaC * D_Tmrt * ehPa + 
				(2.59835559E-06) * TaC * TaC * TaC * D_Tmrt * ehPa + 
				(-4.77136523E-08) * TaC * TaC * TaC * TaC * D_Tmrt * ehPa + 
				(8.64203390E-03) * va * D_Tmrt * ehPa + 
				(-6.87405181E-04) * TaC * va * D_Tmrt * ehPa + 
				(-9.13863872E-06) * TaC * TaC * va * D_Tmrt * ehPa + 
				(5.15916806E-07) * TaC * TaC * TaC * va * D_Tmrt * ehPa + 
				(-3.59217476E-05) * va * va * D_Tmrt * ehPa + 
				(3.28696511E-05) * TaC * va * va * D_Tmrt * ehPa + 
				(-7.10542454E-07) * TaC * TaC * va * va * D_Tmrt * ehPa + 
				(-1.24382300E-05) * va * va * va * D_Tmrt * ehPa + 
				(-7.38584400E-09) * TaC * va * va * va * D_Tmrt * ehPa + 
				(2.20609296E-07) * va * va * va * va * D_Tmrt * ehPa + 
				(-7.32469180E-04) * D_Tmrt * D_Tmrt * ehPa + 
				(-1.87381964E-05) * TaC * D_Tmrt * D_Tmrt * ehPa + 
				(4.80925239E-06) * TaC * TaC * D_Tmrt * D_Tmrt * ehPa + 
				(-8.75492040E-08) * TaC * TaC * TaC * D_Tmrt * D_Tmrt * ehPa + 
				(2.77862930E-05) * va * D_Tmrt * D_Tmrt * ehPa + 
				(-5.06004592E-06) * TaC * va * D_Tmrt * D_Tmrt * ehPa + 
				(1.14325367E-07) * TaC * TaC * va * D_Tmrt * D_Tmrt * ehPa + 
				(2.53016723E-06) * va * va * D_Tmrt * D_Tmrt * ehPa + 
				(-1.72857035E-08) * TaC * va * va * D_Tmrt * D_Tmrt * ehPa + 
				(-3.95079398E-08) * va * va * va * D_Tmrt * D_Tmrt * ehPa + 
				(-3.59413173E-07) * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(7.04388046E-07) * TaC * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(-1.89309167E-08) * TaC * TaC * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(-4.79768731E-07) * va * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(7.96079978E-09) * TaC * va * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(1.62897058E-09) * va * va * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(3.94367674E-08) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(-1.18566247E-09) * TaC * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(3.34678041E-10) * va * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(-1.15606447E-10) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * ehPa + 
				(-2.80626406) * ehPa * ehPa + 
				(0.548712484) * TaC * ehPa * ehPa + 
				(-0.00399428410) * TaC * TaC * ehPa * ehPa + 
				(-9.54009191E-04) * TaC * TaC * TaC * ehPa * ehPa + 
				(1.93090978E-05) * TaC * TaC * TaC * TaC * ehPa * ehPa + 
				(-0.308806365) * va * ehPa * ehPa + 
				(0.0116952364) * TaC * va * ehPa * ehPa + 
				(0.000495271903) * TaC * TaC * va * ehPa * ehPa + 
				(-1.90710882E-05) * TaC * TaC * TaC * va * ehPa * ehPa + 
				(0.00210787756) * va * va * ehPa * ehPa + 
				(-6.98445738E-04) * TaC * va * va * ehPa * ehPa + 
				(2.30109073E-05) * TaC * TaC * va * va * ehPa * ehPa + 
				(4.17856590E-04) * va * va * va * ehPa * ehPa + 
				(-1.27043871E-05) * TaC * va * va * va * ehPa * ehPa + 
				(-3.04620472E-06) * va * va * va * va * ehPa * ehPa + 
				(0.0514507424) * D_Tmrt * ehPa * ehPa + 
				(-0.00432510997) * TaC * D_Tmrt * ehPa * ehPa + 
				(8.99281156E-05) * TaC * TaC * D_Tmrt * ehPa * ehPa + 
				(-7.14663943E-07) * TaC * TaC * TaC * D_Tmrt * ehPa * ehPa + 
				(-2.66016305E-04) * va * D_Tmrt * ehPa * ehPa + 
				(2.63789586E-04) * TaC * va * D_Tmrt * ehPa * ehPa + 
				(-7.01199003E-06) * TaC * TaC * va * D_Tmrt * ehPa * ehPa + 
				(-1.06823306E-04) * va * va * D_Tmrt * ehPa * ehPa + 
				(3.61341136E-06) * TaC * va * va * D_Tmrt * ehPa * ehPa + 
				(2.29748967E-07) * va * va * va * D_Tmrt * ehPa * ehPa + 
				(3.04788893E-04) * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(-6.42070836E-05) * TaC * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(1.16257971E-06) * TaC * TaC * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(7.68023384E-06) * va * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(-5.47446896E-07) * TaC * va * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(-3.59937910E-08) * va * va * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(-4.36497725E-06) * D_Tmrt * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(1.68737969E-07) * TaC * D_Tmrt * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(2.67489271E-08) * va * D_Tmrt * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(3.23926897E-09) * D_Tmrt * D_Tmrt * D_Tmrt * D_Tmrt * ehPa * ehPa + 
				(-0.0353874123) * ehPa * ehPa * ehPa + 
				(-0.221201190) * TaC * ehPa * ehPa * ehPa + 
				(0.0155126038) * TaC * TaC * ehPa * ehPa * ehPa + 
				(-2.63917279E-04) * TaC * TaC * TaC * ehPa * ehPa * ehPa + 
				(0.0453433455) * va * ehPa * ehPa * ehPa + 
				(-0.00432943862) * TaC * va * ehPa * ehPa * ehPa + 
				(1.45389826E-04) * TaC * TaC * va * ehPa * ehPa * ehPa + 
				(2.17508610E-04) * va * va * ehPa * ehPa * ehPa + 
				(-6.66724702E-05) * TaC * va * va * ehPa * ehPa * ehPa + 
				(3.33217140E-05) * va * va * va * ehPa * ehPa * ehPa + 
				(-0.00226921615) * D_Tmrt * ehPa * ehPa * ehPa + 
				(3.80261982E-04) * TaC * D_Tmrt * ehPa * ehPa * ehPa + 
				(-5.45314314E-09) * TaC * TaC * D_Tmrt * ehPa * ehPa * ehPa + 
				(-7.96355448E-04) * va * D_Tmrt * ehPa * ehPa * ehPa + 
				(2.53458034E-05) * TaC * va * D_Tmrt * ehPa * ehPa * ehPa + 
				(-6.31223658E-06) * va * va * D_Tmrt * ehPa * ehPa * ehPa + 
				(3.02122035E-04) * D_Tmrt * D_Tmrt * ehPa * ehPa * ehPa + 
				(-4.77403547E-06) * TaC * D_Tmrt * D_Tmrt * ehPa * ehPa * ehPa + 
				(1.73825715E-06) * va * D_Tmrt * D_Tmrt * ehPa * ehPa * ehPa + 
				(-4.09087898E-07) * D_Tmrt * D_Tmrt * D_Tmrt * ehPa * ehPa * ehPa + 
				(0.614155345) * ehPa * ehPa * ehPa * ehPa + 
				(-0.0616755931) * TaC * ehPa * ehPa * ehPa * ehPa + 
				(0.00133374846) * TaC * TaC * ehPa * ehPa * ehPa * ehPa + 
				(0.00355375387) * va * ehPa * ehPa * ehPa * ehPa + 
				(-5.13027851E-04) * TaC * va * ehPa * ehPa * ehPa * ehPa + 
				(1.02449757E-04) * va * va * ehPa * ehPa * ehPa * ehPa + 
				(-0.00148526421) * D_Tmrt * ehPa * ehPa * ehPa * ehPa + 
				(-4.11469183E-05) * TaC * D_Tmrt * ehPa * ehPa * ehPa * ehPa + 
				(-6.80434415E-06) * va * D_Tmrt * ehPa * ehPa * ehPa * ehPa + 
				(-9.77675906E-06) * D_Tmrt * D_Tmrt * ehPa * ehPa * ehPa * ehPa + 
				(0.0882773108) * ehPa * ehPa * ehPa * ehPa * ehPa + 
				(-0.00301859306) * TaC * ehPa * ehPa * ehPa * ehPa * ehPa + 
				(0.00104452989) * va * ehPa * ehPa * ehPa * ehPa * ehPa + 
				(2.47090539E-04) * D_Tmrt * ehPa * ehPa * ehPa * ehPa * ehPa + 
				(0.00148348065) * ehPa * ehPa * ehPa * ehPa * ehPa * ehPa;
			return UTCI_approx;
		}
		/// <summary>
		/// E1 depends only on absolute temperature T. exp(E1) is then scaled by the relative
		/// humidity and divided by 1000.
		/// </summary>
		private static double CalcPa2(double TaC, double RH)
		{
			double ehPa=0;
		    // The offset is 273.0, so 20 °C gives T = 293.0, the same offset that GetMRT2 uses.
		    double T= TaC+273.0;                              // air temp.
		    // T has to be positive: at T = 0 the 1/T and 1/T² terms divide by zero, and Math.Log
		    // gives NaN for negative T.
		    double E1=-2836.5744/Math.Pow(T,2)-6028.076559/T+19.54263612-0.02737830188*T + 1.6261698E-5*Math.Pow(T,2)+7.0229056E-10*Math.Pow(T,3)-1.8680009E-13*Math.Pow(T,4)+2.7150305*Math.Log(T);
		    // RH is a percentage, and 0.01*RH turns 50 into 0.5. RH = 0 gives exactly 0.
		    ehPa=Math.Exp(E1)*0.01*RH/1000.0;                                     // vapour pressure [kPa]
			return ehPa;
		}	


 		/// <summary>
 		/// Each short-wave flux becomes an equivalent temperature: divide by Eb times 5.67E-08,
 		/// then take the fourth root. These add to the long-wave temperature as fourth powers, and
 		/// the fourth root of the sum is taken. Returns [mean radiant temperature, long-wave-only
 		/// temperature], both in °C. Rh is a percentage and Sh an elevation in degrees.
 		/// </summary>
 		public static double[] GetMRT2(double Tair,double Rh,double D,double I,double Sh, double Tc, double W, double H, double Ab, double Gr, double Eb)
		{
			// Both slots start at Tair, but the method has no early return, so both are always
			// overwritten at the end.
			double[] result =new double[2];
			result[0]=Tair;
			result[1]=Tair;
			// Rh = 0 makes Math.Log return negative infinity, and M2 then becomes NaN. That NaN
			// spreads into D1, TS and both results.
			double M1 = Math.Log(Rh/100) + (17.67 * Tair) / (243.5 + Tair); //value for formula Td
			// Example: Tair 20 and Rh 50 give M1 ≈ 0.648 and M2 ≈ 243.5·0.648/17.022 ≈ 9.27. D1 is
			// then about 0.779 and TS about 275.3 K.
			double M2 = (243.5 * M1) / (17.67 - M1); // dew point temperature
			// sky emissivity
			double D1 = 0.7122 + 0.0056 * M2 + 7.30E-05 * Math.Pow(M2, 2) + 0.0088400000; 
			// sky temperature [K]
			double TS = (Tair + 273.0) * Math.Pow(D1, 0.25);
			// surrounding surface temperature [K]
			double TY = Tc + 273.0;
			// sky view factor
			double F3 = Math.Atan((0.5 * W)/(H-1)) * 180 / Math.PI * 0.0056;
			// surrounding surfaces view factor
			double F1 = (1 - F3);
			// emissivity of the surrounding surfaces
			double Es = 0.95;
			// emissivity of the sky
			double Ea = 0.95;
			// projected fraction of the body for diffuse radiation
			double Fp = 0.5;

			// em depends only on the solar elevation and weights the direct short-wave term. At Sh
			// = 0 it is 0.3081.
			double em = 4.30E-07 * Math.Pow(Sh, 3) - 6.80E-05 * Math.Pow(Sh, 2) + 3.00E-4 * Sh + 0.3081000000;

			// long-wave radiant temperature [K]
			double D99 = Math.Pow(1 / Eb * (F3 * Math.Pow(TS, 4) * Ea + F1 * Math.Pow(TY, 4) * Es), 0.25);
			// diffuse and reflected short-wave radiant temperature [K]
			double SD102 = Math.Pow((D*Fp + (D+I*Math.Sin(Sh*Math.PI/180))* Gr)*Ab * 0.725 / (Eb * 5.67E-08), 0.25);
			// direct short-wave radiant temperature [K]
			double D101 = Math.Pow(I * em * Ab * 0.725/ (Eb * 5.67E-08), 0.25);
			// mean radiant temperature [K] according to the Stefan-Boltzmann equation
				double DE105 = Math.Pow((Math.Pow(D99, 4.0)+Math.Pow(SD102, 4)+Math.Pow(D101, 4)),0.25);
			// Example: I = 0, D = 100, Tair = Tc = 20 and Rh = 50. SD102 =
			// (70·0.5·0.725/(0.95·5.67E-08))^0.25 ≈ 147.3 K. Combined with the 290.5 K long-wave
			// part, this gives (7.121E9 + 4.711E8)^0.25 ≈ 295.2 K, or about 22.2 °C.
			result[0]=DE105-273.0;
			// Element 1 keeps only the long-wave part. With Ea, Es and Eb all 0.95, the
			// emissivities cancel, leaving (F3·TS⁴ + F1·TY⁴)^0.25.
			result[1]=D99-273.0;
			return result;
		}
	}
}
