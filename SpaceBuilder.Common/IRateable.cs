/*
 * Contract for rateable items: rating count and sum, a read-only average, and a Ratings list that
 * takes a topNumber argument.
 */
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    public interface IRateable
    {
        int TotalRatings { get; set; }

        int RatingSum { get; set; }

        double RatingAverage { get; }

        System.Collections.IList Ratings(int topNumber);
    }
}
