/*
 * Scores trips and averages the scores. Evaluator pairs each trip with the value its Metric gives
 * it. WalkScore turns a trip's distance into a capped decaying score. WeightedByPeople averages
 * such pairs by the people each trip carries.
 */
using System;
using System.Collections.Generic;
using Prisarix.Core;
using System.Linq;

namespace Prisarix.Core
{
    public static class EvaluatorExtensions
    {
        public static double WeightedByPeople(this IEnumerable<Weighted<Trip>> tripVector)
        {
            double totalPeople = 0, totalScore = 0;
            
            foreach (var (trip, score) in tripVector)
            {
                totalPeople += trip.People;
                totalScore += score * trip.People;
            }

            // Example: scores 50 and 100 for 2 and 3 people give (100 + 300) / 5 = 80; an empty
            // sequence gives 0/0, which is NaN.
            double weightedScore = totalScore / totalPeople;
            return weightedScore;
        }
    }

    public class Evaluator
    {
        public Metric Metric { get; set; }
        
        public IEnumerable<Weighted<Trip>> EvaluateTrips(PrisarixModel model, IEnumerable<Trip> trips)
        {
            // Select is lazy, so Metric.Evaluate runs only as the result is enumerated, and Metric
            // must be set by then.
            return trips.Select(trip => new Weighted<Trip>(trip, Metric.Evaluate(model, trip)));
        }
    }

    /// <summary>
    /// The WalkScore metric
    /// </summary>
    public class WalkScore : Metric
    {
        public static double MAX_DISTANCE = 2400; // meters

        // decay score function that starts at 99.5 and falls to zero at 2400m
        private static double a = -17.15, b = 89.45, c = -126.37, d = 4.639, e = 7.58, f = 99.5; 
        
        private static double DecayFunction(double x)
        {
            var y = a * Math.Pow(x, 5) + b * Math.Pow(x, 4) + c * Math.Pow(x, 3) + d * Math.Pow(x, 2) + e * x + f;
            return Math.Min(100, y);
        }

        public double Evaluate(PrisarixModel model, Trip trip)
        {
            // The polynomial takes kilometres, so the cutoff compares against 2.4; at 0 km the
            // score is f = 99.5, and Math.Min caps any value at 100.
            double dist = trip.Distance(DistanceUnit.METERS) / 1000;
            return dist < MAX_DISTANCE / 1000 ? DecayFunction(dist) : 0;
        }
    }
}
