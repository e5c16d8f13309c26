using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Validation.Framework.Attributes;
using Privitix.Web;

namespace WelmeRel.Online.Directory.ViewBags
{
    /// <summary>
    /// Details of a view used when editing it
    /// </summary>
    [Serialize]
    public class ViewDetailsBag : ViewBag
    {
        /// <summary>
        /// Instantiates an empty ViewDetailsBag
        /// </summary>
        public ViewDetailsBag()
        {
        }

        /// <summary>
        /// Instantiates a ViewDetailsBag from the given view
        /// </summary>
        /// <param name="view">The view to copy the details from</param>
        public ViewDetailsBag(View view)
        {
            // The view argument must not be null.
            ID = view.ID;
            Name = view.Name;
            Description = view.Description;
            StatusFilter = view.StatusFilter;
            MatchAllTags = view.MatchAllTags;
            // Copies the tag IDs into a new array, so later edits to the bag do not touch the
            // view's own collection.
            TagIDs = new List<int>((IEnumerable<int>)view.TagIDs).ToArray();
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        [Required]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize]
        public GateUserNetStatus StatusFilter { get; set; }

        [Serialize]
        public bool MatchAllTags { get; set; }

        [Serialize]
        public int[] TagIDs { get; set; }
    }
}
