/*
 * Holds a named view as a serializable bag: an id, a required name, an optional description, a
 * GateUserNetStatus status filter, and tag ids with a MatchAllTags flag. Only Name carries a
 * validation rule.
 */
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;
using WelmeRel.Online.Directory;
namespace WelmeRel.Admin.Service.ViewBags
{
    [Serialize]
    public class ViewDetailsBag : ViewBag
    {
        // Fields...
        private int id;
        private string name;
        private string description;
        private GateUserNetStatus statusFilter;
        private bool matchAllTags;
        /// <summary>
        /// Null on a new instance, since this class has no Empty factory and the constructor sets
        /// nothing, so readers of TagIDs may see null.
        /// </summary>
        private int[] tagIds;

        public ViewDetailsBag()
        {
        }


        /// <summary>
        /// Serialized under the lowercase name id; the other properties pass no name to the
        /// attribute.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [Required, Serialize]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        [Serialize]
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Starts at the enum's default, numeric 0, unless set.
        /// </summary>
        [Serialize]
        public GateUserNetStatus StatusFilter
        {
            get
            {
                return this.statusFilter;
            }
            set
            {
                this.statusFilter = value;
            }
        }

        [Serialize]
        public bool MatchAllTags
        {
            get
            {
                return this.matchAllTags;
            }
            set
            {
                this.matchAllTags = value;
            }
        }

        [Serialize]
        public int[] TagIDs
        {
            get
            {
                return this.tagIds;
            }
            set
            {
                this.tagIds = value;
            }
        }
    }
}
