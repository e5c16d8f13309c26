/*
 * Contract for turning a stream into a list of point-of-interest bags.
 */
using System.Collections.Generic;
using System.IO;

namespace WelmeRel.PointsOfInterest.Import
{
    public interface IPointOfInterestParser
    {
        List<PointOfInterestBag> Parse(Stream stream);
    }
}
