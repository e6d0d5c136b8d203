using Prisarix.Core.Data;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Collections.Generic;
using Prisarix.Core;

/// <summary>
/// Holds one year of hourly EPW data as parallel arrays; index i in every hourly array is the same
/// record; the constructor throws on a file it cannot read.
/// </summary>
public class Weather
{
    // code for reading epw to get weather data
    public string epwFilePath;
    public int[] MonthArray;
    public int[] HourArray;
    public double[] DryBulbTemp;
    public double[] DewPointTemp;
    public double[] RelativeHumidity;
    public double[] Pressure;
    public double[] WindSpeed;
    public int[] WindDirection;
    public double[] DirectNormalRadiation;
    public double[] DiffuseHorizontalRadiation;
    public double[] HorRadiation;
    public double[] NormalRadiation;
    public double[] SkyRadiation;
    public double[] GHorRadiation;
    public double[] TotalSkyCover;
    public double[] OpaqSkyCover;
    public string Location;
    public double Latitude;
    public double Longitude;
    public double TimeZone;
    public double[] DirectNormalIllum;
    public double[] DiffuseHorizontalIllum;
    public double[] SolarElevation;
    public double[] SolarAzi;

    public double[] DailyWaterMainsTemperature;

    /// <summary>
    /// Only depths of exactly 0.5, 2 and 4 m get an entry; any other depth in the file is left out,
    /// so look keys up with TryGetValue.
    /// </summary>
    public Dictionary<DepthBelowGround, double[]> GroundTemp; // monthly ground temperatures at 0.5, 2, and 4 m depth

    public Weather(string filePath)
    {
        // Any parse or IO failure is printed and thrown on, so no partly filled object comes back.
        try {
            var lines = File.ReadAllLines(filePath);



            // Location Data Components
            var locationData = lines[0].Split(separator: ',');
            // Header fields are read by position: 1 is the place name, 6 to 8 are latitude,
            // longitude and time zone.
            Location = Regex.Replace(locationData[1], @"\s+", ""); // removes the white space in location string
            Latitude = Double.Parse(locationData[6], CultureInfo.InvariantCulture);
            Longitude = Double.Parse(locationData[7], CultureInfo.InvariantCulture);
            TimeZone = Double.Parse(locationData[8], CultureInfo.InvariantCulture);


            // Ground temperature line: field 1 is the count, then 16 fields per depth, with the
            // depth first and 12 monthly values starting four fields later.
            var groundTempline = lines[3].Split(separator: ',');
            var numgroundtemps = int.Parse(groundTempline[1]);
            // This local shadows the field; the field is set only after the whole line has been
            // parsed.
            Dictionary<DepthBelowGround, double[]> GroundTemp = new Dictionary<DepthBelowGround, double[]>();

            for (int i = 0; i < numgroundtemps; i++) { 
                // For depth block i = 1 the depth is field 18 and its months are fields 22 to 33.
                var depthofsoiltemp = double.Parse(groundTempline[2+i*16], CultureInfo.InvariantCulture);
                // Exact double matches on depth; a value written as 0.50 still parses to 0.5.
                switch (depthofsoiltemp) {
                    case 0.5:
                        // Dictionary.Add throws on a repeated depth, which ends up in the outer
                        // catch.
                        GroundTemp.Add(DepthBelowGround.Half, groundTempline.Skip(i * 16 + 6).Take(12).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()); // monthly avg ground temp at 0.5 m
                        break;
                    case 2:
                        GroundTemp.Add(DepthBelowGround.Two, groundTempline.Skip(i * 16 + 6).Take(12).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()); // monthly avg ground temp at 2 m

                        break;
                    case 4:
                        GroundTemp.Add(DepthBelowGround.Four, groundTempline.Skip(i * 16 + 6).Take(12).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()); // monthly avg ground temp at 4 m
                        break;
                    default:
                        break;
                }
            }

            this.GroundTemp = GroundTemp;


            // Weather Data Components
             var weather = lines.Skip(8).Take(8760).ToArray(); // number of timesteps in 1 yr

        
            MonthArray = weather.Select(o => int.Parse(o.Split(separator: ',')[1])).ToArray();
            HourArray = weather.Select(o => int.Parse(o.Split(separator: ',')[3])).ToArray();


            epwFilePath = filePath;
            DryBulbTemp = weather.Select(o => double.Parse(o.Split(separator: ',')[6], CultureInfo.InvariantCulture)).ToArray();

            DewPointTemp = weather.Select(o => double.Parse(o.Split(separator: ',')[7], CultureInfo.InvariantCulture)).ToArray();
            RelativeHumidity = weather.Select(o => double.Parse(o.Split(separator: ',')[8], CultureInfo.InvariantCulture)).ToArray();

            Pressure = weather.Select(o => double.Parse(o.Split(separator: ',')[9], CultureInfo.InvariantCulture)).ToArray();
            WindSpeed = weather.Select(o => double.Parse(o.Split(separator: ',')[21], CultureInfo.InvariantCulture)).ToArray();
            // Direction is parsed as double and then truncated to int, so 359.9 becomes 359.
            WindDirection = Array.ConvertAll(weather.Select(o => double.Parse(o.Split(separator: ',')[20], CultureInfo.InvariantCulture)).ToArray(), x => (int)x);


            DirectNormalRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[14], CultureInfo.InvariantCulture)).ToArray();
            DiffuseHorizontalRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[15], CultureInfo.InvariantCulture)).ToArray();

            HorRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[10], CultureInfo.InvariantCulture)).ToArray();
            NormalRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[11], CultureInfo.InvariantCulture)).ToArray();
            SkyRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[12], CultureInfo.InvariantCulture)).ToArray();
            GHorRadiation = weather.Select(o => double.Parse(o.Split(separator: ',')[13], CultureInfo.InvariantCulture)).ToArray();
            DirectNormalIllum = weather.Select(o => double.Parse(o.Split(separator: ',')[17], CultureInfo.InvariantCulture)).ToArray(); // direct normal illumination
            DiffuseHorizontalIllum = weather.Select(o => double.Parse(o.Split(separator: ',')[18], CultureInfo.InvariantCulture)).ToArray(); // diffuse horizontal illumination
            TotalSkyCover = weather.Select(o => double.Parse(o.Split(separator: ',')[22], CultureInfo.InvariantCulture)).ToArray();
            OpaqSkyCover = weather.Select(o => double.Parse(o.Split(separator: ',')[23], CultureInfo.InvariantCulture)).ToArray();

            var year = weather.Select(o => double.Parse(o.Split(separator: ',')[0], CultureInfo.InvariantCulture)).ToArray();
            var month = weather.Select(o => double.Parse(o.Split(separator: ',')[1], CultureInfo.InvariantCulture)).ToArray();
            var day = weather.Select(o => double.Parse(o.Split(separator: ',')[2], CultureInfo.InvariantCulture)).ToArray();
            var hour = weather.Select(o => double.Parse(o.Split(separator: ',')[3], CultureInfo.InvariantCulture)).ToArray();


            // Built but not read anywhere in this method.
            var fullDate = weather.Select(o => o.Split(separator: ',')[0] + "." + o.Split(separator: ',')[1] + "." + o.Split(separator: ',')[2] + " " + o.Split(separator: ',')[3]).ToArray();

            SolarElevation = new double[8760];
            SolarAzi = new double[8760];

            for (int i = 0; i < year.Length; i++) {

                // Hour h in the file is the period ending at h, so hour - 1 with minute 30 places
                // the sun at the middle of that hour; for example, hour 1 is 00:30.
                var n = SolarGeometry.solarelevation(Latitude, Longitude, year[i], month[i],  day[i], hour[i] - 1, 30, 0, TimeZone);
                var n2 = SolarGeometry.solarazimuth(Latitude, Longitude, year[i], month[i], day[i], hour[i]-1, 30, 0, TimeZone);


                SolarElevation[i] = n;
                SolarAzi[i] = n2;



            }


            // Must run after DryBulbTemp and Latitude are set, since the correlation reads both.
            DailyWaterMainsTemperature = WaterMainsTempFromCorrelation();

        } catch (Exception e)
        {
            Console.WriteLine("Bad weather data: " + e.Message);
            throw;
        }
    }



    public DateTime GetColdestDay() {

        var averages = GetDailyAverages(DryBulbTemp);
        var coldestIndex = GetIndexOfMin(averages);
        return GetDateTimeForDayIndex(coldestIndex);

    }

    public DateTime GetHottestDay()
    {

        var averages = GetDailyAverages(DryBulbTemp);
        var coldestIndex = GetIndexOfMax(averages);
        return GetDateTimeForDayIndex(coldestIndex);

    }



    /// <summary>
    /// Takes consecutive 24-value blocks; the input needs at least 8760 values, or the last days
    /// have nothing to average and Average throws.
    /// </summary>
    public static double[] GetDailyAverages(double[] hourlyData) { // assumes 365 days
        var dailyAvgs = new double[365];
        for (int i = 0; i < 365; i++) {
            var startIndex = i * 24;
            var endIndex = startIndex + 24;

            dailyAvgs[i] = hourlyData.Skip(startIndex).Take(endIndex - startIndex).Average();
        }
        return dailyAvgs;

    }

    /// <summary>
    /// Ties keep the first index; an empty array throws.
    /// </summary>
    public static int GetIndexOfMax(double[] arr) {
        double maxValue = arr[0];
        int maxIndex = 0;

        for (int i = 1; i < arr.Length; i++) {
            if (arr[i] > maxValue) {
                maxValue = arr[i];
                maxIndex = i;
            }
        }
        return maxIndex;
    }


    public static int GetIndexOfMin(double[] arr) {
        double maxValue = arr[0];
        int maxIndex = 0;

        for (int i = 1; i < arr.Length; i++) {
            if (arr[i] < maxValue) {
                maxValue = arr[i];
                maxIndex = i;
            }
        }
        return maxIndex;
    }





    /// <summary>
    /// Returns a 0-based hour; 1 Jan 00:00 gives 0, in step with GetDOY below.
    /// </summary>
    public static int GetHOY(DateTime date) => (date.DayOfYear - 1) * 24 + date.Hour;

    /// <summary>
    /// Returns a 0-based day; hour 8759 gives day 364.
    /// </summary>
    public static int GetDOY(int hourIndex) => GetDateTimeForHourIndex(hourIndex).DayOfYear - 1;


    public static DateTime GetDateTimeForHourIndex(int hourIndex)
    {
        // A fixed non-leap year keeps 8760 hours and 365 days in line with the arrays.
        var baseYear = new DateTime(2017, 1, 1); // non-leap year
        var result = baseYear.AddHours(hourIndex);
        return result;
    }
    public static DateTime GetDateTimeForDayIndex(int day)
    {
        var baseYear = new DateTime(2017, 1, 1); // non-leap year
        var result = baseYear.AddDays(day);
        return result;
    }

    public static double GetHourlyValue(double[] arr, int index)
    {
        int length = arr.Length;
        // C# % keeps the sign of the dividend: -1 % 8760 is -1, and the step below turns it into
        // 8759.
        int idx = index % length;

        // Handle negative indices, adjusting to a proper modulo behavior
        if (idx < 0)
        {
            idx += length;
        }

        return arr[idx];
    }



    /// <summary>
    /// Daily water mains temperature in °C from an air-temperature correlation worked in °F, with
    /// the annual mean and the monthly range of dry bulb as inputs.
    /// </summary>
    public double[] WaterMainsTempFromCorrelation() {
        double Tsoil = DryBulbTemp.Average();
        double[] TSoilMonthly = GetMonthlyAve(DryBulbTemp);
       
        
        // Range of monthly means, not of hourly extremes.
        double deltaT = TSoilMonthly.Max() - TSoilMonthly.Min();
        

        double Tsoil_F = Tsoil * 1.8 + 32;
        double deltaT_F = deltaT * 1.8;
        // For example, a mean of 10 °C is 50 °F, so Aratio = 0.46 and dif = 29.
        double Aratio = 0.4 + 0.01 * (Tsoil_F - 44);
        double dif = 35 - 1.00 * (Tsoil_F - 44);
        
        // Calculate “latitude sign” to flip the seasonal sine if in the Southern Hemisphere
        int latSign = (Latitude >= 0) ? +1 : -1;
        
        double[] twaterArray = new double[365];
        for (int doy = 0; doy < 365; doy++) {
            // The correlation is evaluated in °F, then converted to °C.

            // 1) The harmonic uses the 0-based day of the year:
            double day = doy;

            // 2) Factor from sinusoid: 0.986*(day - 15 - dif) - 90 => in degrees
            double angle = (0.986 * (day - 15 - dif)) * (Math.PI / 180.0) - (Math.PI / 2.0); 

            // 3) Seasonal amplitude, flipped in the Southern Hemisphere:
            double seasonalSwing = Aratio * (deltaT_F / 2) * latSign;

            // Full Fahrenheit = "Tsoil_F + 6.0 + seasonalSwing * sin(angle)"
            double T_F_potable = Tsoil_F + 6.0 + seasonalSwing * Math.Sin(angle);

            // clamp at 32°F minimum
            if (T_F_potable < 32) T_F_potable = 32;

            // Convert to Celsius
            double T_C_potable = (T_F_potable - 32) * 5.0 / 9.0;
            twaterArray[doy] = T_C_potable;
        }

        return twaterArray;
    }

    /// <summary>
    /// hour is an hour-of-year index 0 to 8759; anything past 8759 wraps into the next calendar
    /// year and comes out as the wrong day.
    /// </summary>
    public double GetWaterMainsTemp(int hour) {
        var doy = GetDOY(hour);
        return DailyWaterMainsTemperature[doy];

    }



    /// <summary>
    /// Month slices assume a 365-day, 8760-value series that starts on 1 January.
    /// </summary>
    public static double[] GetMonthlyAve(double[] arr8760) {
        if (arr8760 == null)
            return null;

        int[] daysInMonth = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        double[] result = new double[12];

        result[0] = arr8760.Take(daysInMonth[0] * 24).Average(); // Jan
        result[1] = arr8760.Skip(daysInMonth.Take(1).Sum() * 24).Take(daysInMonth[1] * 24).Average(); // Feb
        result[2] = arr8760.Skip(daysInMonth.Take(2).Sum() * 24).Take(daysInMonth[2] * 24).Average(); // Mar
        result[3] = arr8760.Skip(daysInMonth.Take(3).Sum() * 24).Take(daysInMonth[3] * 24).Average(); // Apr
        result[4] = arr8760.Skip(daysInMonth.Take(4).Sum() * 24).Take(daysInMonth[4] * 24).Average(); // May
        result[5] = arr8760.Skip(daysInMonth.Take(5).Sum() * 24).Take(daysInMonth[5] * 24).Average(); // June
        result[6] = arr8760.Skip(daysInMonth.Take(6).Sum() * 24).Take(daysInMonth[6] * 24).Average(); // July
        result[7] = arr8760.Skip(daysInMonth.Take(7).Sum() * 24).Take(daysInMonth[7] * 24).Average(); // August
        result[8] = arr8760.Skip(daysInMonth.Take(8).Sum() * 24).Take(daysInMonth[8] * 24).Average(); // Sept
        result[9] = arr8760.Skip(daysInMonth.Take(9).Sum() * 24).Take(daysInMonth[9] * 24).Average(); // Oct
        result[10] = arr8760.Skip(daysInMonth.Take(10).Sum() * 24).Take(daysInMonth[10] * 24).Average(); // Nov
        result[11] = arr8760.Skip(daysInMonth.Take(11).Sum() * 24).Take(daysInMonth[11] * 24).Average(); // Dec

        return result;
    }

        
}

/// <summary>
/// Used for Grasshopper or other static scripting of weather importing from EPW and returning selected data, such as the average temperature for a season and time of day.
/// </summary>
public static class WeatherExtension
{
    /// <summary>
    /// Load EPW, select hours by season and time-of-day period,
    /// then return the averages of the selected hours as climate descriptors.
    ///
    /// PARAMETERS
    /// epwPath              : Path to .epw file
    /// seasonIndex0based    : index into Key.SeasonOptions
    /// timePeriodIndex0based: index into Key.TimeOfDayOptions
    /// </summary>
    public static void LoadSelectedVariablesFromEpw(
        string epwPath,
        int seasonIndex0based,
        int timePeriodIndex0based,
        out double temperature,
        out double humidity,
        out double windspeed,
        out double ghi,
        out double dhi,
        out double dni)
    {
        // Initialize outputs
        temperature = double.NaN;
        // The NaN values remain if no hour matches; an empty list averages to NaN below.
        humidity = double.NaN;
        windspeed = double.NaN;
        ghi = double.NaN;
        dhi = double.NaN;
        dni = double.NaN;

        // 1. Read entire EPW
        Weather weather = new Weather(epwPath);

        // 2. Prepare lists to accumulate values
        List<double> tempList = new List<double>();
        List<double> humList = new List<double>();
        List<double> windList = new List<double>();
        List<double> ghiList = new List<double>();
        List<double> dhiList = new List<double>();
        List<double> dniList = new List<double>();


        // An out-of-range index throws here, and it is not caught.
        var monthIndices= Key.SeasonToMonths[Key.SeasonOptions[seasonIndex0based]];


        var hourIndices = Key.TimePeriodToHour[Key.TimeOfDayOptions[timePeriodIndex0based]];


        // .. for 8760 lines of data, check which lines month and hour are in the specified range and if so, add weather value to the relevant list
        for (int i = 0; i < 8760; i++)
        {
            bool monthOK = monthIndices.Contains(weather.MonthArray[i]);
            bool hourOK = hourIndices.Contains(weather.HourArray[i]);

            if (monthOK && hourOK)
            {
                tempList.Add(weather.DryBulbTemp[i]);
                humList.Add(weather.RelativeHumidity[i]);
                windList.Add(weather.WindSpeed[i]);
                ghiList.Add(weather.GHorRadiation[i]);
                dhiList.Add(weather.DiffuseHorizontalRadiation[i]);
                dniList.Add(weather.DirectNormalRadiation[i]);
            }
        }

        // weather is never null after new, so the else branch never runs.
        if (weather != null)
        {

            // Feed these climate descriptors into PrisarixClimateData:
            PrisarixClimateData climateYourCity = new PrisarixClimateData(
                  epwPath,
                  tempList.Count > 0 ? tempList.Average() : double.NaN,
                  humList.Count > 0 ? humList.Average() : double.NaN,
                  windList.Count > 0 ? windList.Average() : double.NaN,
                  dhiList.Count > 0 ? dhiList.Average() : double.NaN,
                  ghiList.Count > 0 ? ghiList.Average() : double.NaN,
                  dniList.Count > 0 ? dniList.Average() : double.NaN
            );
            temperature = climateYourCity.TEMPERATURE;
            humidity = climateYourCity.HUMIDITY;
            windspeed = climateYourCity.WINDSPEED;
            ghi = climateYourCity.GHI;
            dhi = climateYourCity.DHI;
            dni = climateYourCity.DNI;

        }
        else
        {
            Console.WriteLine("Failed to read EPW file");
        }
    
    }
}
