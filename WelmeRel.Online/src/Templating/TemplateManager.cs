/*
 * Extends the base template manager with two removal operations. RemovePartialTemplateMerge hands
 * the work to the server as a command sent over a short-lived client connection.
 * RemoveTemplateChildren does the work locally inside one transaction: it deletes or dereferences
 * the target's copies of the source template's children, removes the merge record and signals a
 * RemoveTemplateChildren event.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.DAO;
using NLog;
using Privitix.Templating;
using System.Web;
using Privitix.ObjectEvent;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Templating;

namespace WelmeRel.Online.Templating
{
        public class TemplateManager : Privitix.Templating.TemplateManager
        {
                private Logger m_nlog = LogManager.GetCurrentClassLogger();


                public TemplateManager()
                        : base()
                {
                }

                public void RemovePartialTemplateMerge(BOItem partialTemplateItem, BOItem targetItem, Guid referenceGuid)
                {
                        // Opens a connection as the system user for this single command and
                        // disconnects after sending it.
                        WelmeRelClientCmd welmerelClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                        welmerelClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                        welmerelClient.CmdToServer(new RemovePartialTemplateCmdBuilder(partialTemplateItem.ID, partialTemplateItem.BOType, targetItem.ID, targetItem.BOType, referenceGuid));
                        welmerelClient.Disconnect();
                }

                public void RemoveTemplateChildren(Guid sourceTemplateGuid, Guid targetTemplateGuid, Guid referenceGuid)
                {

                        // sourceTemplateGuid must resolve to a template, because its ID is read
                        // below. If the target is not found, all removal is skipped and only the
                        // commit runs.
                        TemplateBag sourceTemplate = GetTemplateByGuid(sourceTemplateGuid);
                        TemplateBag targetTemplate = GetTemplateByGuid(targetTemplateGuid);

                        using (AutoTransaction transaction = new AutoTransaction())
                        {
                                List<TemplateBag> children = new List<TemplateBag>(GetTemplatesByParent(sourceTemplate.ID));

                                if (targetTemplate != null)
                                {
                                        List<TemplateBag> targetTemplates = new List<TemplateBag>();

                                        // Children are matched by TemplateGuid. If the source has
                                        // children A and B and the target has A and C, only the
                                        // target's A is processed. The matches are gathered first
                                        // and handled after this enumeration ends.
                                        foreach (TemplateBag targetChildTemplate in GetTemplatesByParent(targetTemplate.ID))
                                        {
                                                if (children.Exists(template => (template.TemplateGuid == targetChildTemplate.TemplateGuid)))
                                                {
                                                        targetTemplates.Add(targetChildTemplate);
                                                }
                                        }

                                        foreach (TemplateBag targetChildTemplate in targetTemplates)
                                        {
                                                // A child with a count of 1 or less has no other
                                                // user, so its object and template record are
                                                // deleted. A higher count is only decremented and
                                                // the child stays.
                                                if (targetChildTemplate.RefCount <= 1)
                                                {
                                                        BOItem ourItem = (BOItem)BOBase.CreateObject(targetChildTemplate.ObjectType);

                                                        try
                                                        {
                                                                // A failed load is swallowed; the ID check below
                                                                // then decides whether there is an object to delete.
                                                                ourItem.LoadByID(targetChildTemplate.ObjectID);
                                                        }
                                                        catch
                                                        {
                                                                // Ignore exception... item may not exist
                                                        }

                                                        if (ourItem.ID > 0)
                                                        {
                                                                ourItem.Remove();
                                                                ourItem.Update();
                                                        }

                                                        // The template record is removed even when the
                                                        // object could not be loaded.
                                                        Remove(targetChildTemplate.ObjectID, targetChildTemplate.ObjectType, targetTemplate.ObjectID, targetTemplate.ObjectType, true);
                                                }
                                                else
                                                {
                                                        DecrementRefCount(targetChildTemplate.ID);
                                                }
                                        }

                                        // Runs after the children are handled; listeners are then
                                        // told through the RemoveTemplateChildren event.
                                        MergeWriter.RemoveMerge(targetTemplate, sourceTemplate);
                                        ObjectEventManager eventManager = new ObjectEventManager();
                                        eventManager.Signal(new TemplateEventPublisher(sourceTemplate.TemplateGuid, targetTemplate.TemplateGuid, referenceGuid), TemplateEventPublisher.REMOVE_TEMPLATE_CHILDREN, null);
                                }

                                // Reached only if every step above completed without throwing.
                                transaction.Commit();
                        }
                }
        }
}
