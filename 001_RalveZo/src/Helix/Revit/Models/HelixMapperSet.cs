/*
 * Stores an ordered list of width rules, each naming a family type, and returns the family type of
 * the first rule that a given width satisfies.
 */
using System.Collections.Generic;
using System.Linq;
using RalveZo.Helix.Revit.UI.Helpers.Enum;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixMapperSet
    {
        public List<HelixMapper> HelixMappers { get; set; }

        public HelixMapperSet(List<HelixMapper> helixMappers)
        {
            HelixMappers = helixMappers;
        }

        /// <summary>
        ///     Returns the matched family type.
        /// </summary>
        public string FindClosestFamilyTypeIDMapperBasedOnWidth(double width)
        {
            // An empty list gives an empty string, while a non-empty list in which nothing matches
            // gives "-1".
            if (!HelixMappers.Any())
                return string.Empty;

            // With rules [LessThan 1.0 for A, GreaterThan 0.5 for B], a width of 0.8 satisfies
            // both, but A is returned because it comes first.
            foreach (var mapper in HelixMappers)
            {
                if (mapper.IsMapperWithinWidthRange(width))
                {
                    return mapper.FamilyTypeUniqueId;
                }
            }

            return "-1";
        }
    }

    public class HelixMapper
    {
        public string FamilyTypeUniqueId { get; set; }

        public MapperEvaluator Evaluator { get; set; }

        public double Input { get; set; }

        public bool IsMapperWithinWidthRange(double width)
        {
            // Any evaluator other than LessThan is treated as greater-than, and both tests are
            // strict: with Input 2.0, a width of exactly 2.0 matches neither.
            return Evaluator == MapperEvaluator.LessThan ? width < Input : width > Input;
        }
    }
}
