/*
 * Event source that carries the partial template, target template and reference GUIDs of a
 * template-children removal to ObjectEventManager listeners; its ID is always 0.
 */
using System;
using Privitix.ObjectEvent;

namespace WelmeRel.Online.Templating
{
        public class TemplateEventPublisher : IPublisher
        {
                /// <summary>
                /// Event name that TemplateManager.RemoveTemplateChildren signals together with
                /// this publisher.
                /// </summary>
                public static readonly string REMOVE_TEMPLATE_CHILDREN = "RemoveTemplateChildren";

                public Guid PartialTemplateGuid { get; set; }
                public Guid TargetTemplateGuid { get; set; }
                public Guid ReferenceGuid { get; set; }

                public TemplateEventPublisher(Guid partialTemplateGuid, Guid targetTemplateGuid, Guid referenceGuid)
                {
                        PartialTemplateGuid = partialTemplateGuid;
                        TargetTemplateGuid = targetTemplateGuid;
                        ReferenceGuid = referenceGuid;
                }

                #region IPublisher Members

                public int ID
                {
                        get { return 0; }
                }

                #endregion
        }
}
