/*
 * Invites users into a buddy group by email address. An activated user is invited directly, and an
 * existing user who is not activated gets a new-invitation mail. An unknown address becomes a
 * pending, unactivated user who gets a private buddy group, an invitation and a mail. The
 * InviteMember override adds a reminder mail after the base invitation. Both mail helpers fill
 * template fields from the group Owner and ApplicationID and send with that application's SMTP
 * settings. Reminder SMTP failures are only logged, while new-invitation failures propagate so
 * InviteByEmail can undo the pending user.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using Privitix.Directory;
using System.Collections.Specialized;
using Privitix.Directory.DAO;
using System.Text.RegularExpressions;

namespace WelmeRel.BuddyTracker
{
    public class BTBuddyGroup : BuddyGroup
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of the class.
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public BTBuddyGroup() { }

        public BTBuddyGroup(GateUser gateUserOwner, Privitix.Directory.Application app)
            : base(gateUserOwner, app)
        {
        }

        /// <summary>
        /// Invite e-mail address to BuddyList. Send email invitation if not registered.
        /// </summary>
        /// <param name="strEmailAddress">Email address to invite</param>
        /// <param name="strEmailMessage">Message to include in email invitation</param>
        public void InviteByEmail(string strEmailAddress, string strEmailMessage)
        {
            m_nlog.Trace("Enter buddyList = {0}, strEmailAddress = {1}, strEmailMessage = {2}", this, strEmailAddress, strEmailMessage);
            try
            {
                GateUser userToInvite = new GateUser();
                try
                {
                    // An address with no matching user ends up in the UserNotFoundException catch
                    // below, which creates a pending user.
                    userToInvite.LoadByEmail(strEmailAddress);
                    m_nlog.Trace("Loaded User to invite = {0}", userToInvite);
                    if (userToInvite.IsActivated)
                    {
                        m_nlog.Trace("User = {0} Activated do invite...", userToInvite);
                        try
                        {
                            // This calls the override, so an activated user is also sent a
                            // reminder mail when their address is valid; an already pending
                            // invitation is only logged.
                            this.InviteMember(userToInvite);
                            m_nlog.Info("User = {0} Invites to BuddyList {1} OK", userToInvite, this);
                        }
                        catch (Online.InvitePendingException ex)
                        {
                            m_nlog.InfoException(ex.Message,ex);
                        }
                    }
                    else
                    {
                        m_nlog.Trace("User = {0} Not activated Send Mail.....", userToInvite);
                        // An existing but unactivated user gets only the new-invitation mail here
                        // and is not added to the group.
                        m_SendInviteNewMail(userToInvite, strEmailMessage);
                        m_nlog.Trace("Message sent OK");
                    }
                }
                catch (UserNotFoundException)
                {
                    //Create possible username from email
                    m_nlog.Trace("User not found with email = {0}", strEmailAddress);

                    string userName = strEmailAddress;
                    // The username is the address itself, cut to its first 15 characters, so a
                    // 22-character address keeps only characters 0 to 14.
                    if (strEmailAddress.Length > 15)
                        userName = userName.Substring(0, 15);
                    // If the cut name fails validation, every character other than a letter, dot,
                    // underscore or @ is stripped, so digits, hyphens and plus signs are removed.
                    if (!User.IsValidUsername(userName))
                        userName = Regex.Replace(userName, "[^a-zA-Z._@]", "");

                    userToInvite.Username = userName;
                    userToInvite.Email = strEmailAddress;
                    userToInvite.IsActivated = false;
                    // The pending user is saved before the group and invitation that refer to it
                    // are created.
                    userToInvite.Update();
                    m_nlog.Info("Temporary pending user created Username = {0}", userToInvite);

                    // The application is loaded by this group's ApplicationID and used to
                    // construct the pending user's own group.
                    Privitix.Directory.Application app = new Privitix.Directory.Application();
                    app.LoadByID(ApplicationID);
                    //Create standard Buddylist for pending user
                    BTBuddyGroup buddyListNew = new BTBuddyGroup(userToInvite, app);
                    // The pending user's group is private and belongs to the same application as
                    // this group.
                    buddyListNew.IsPublic = false;
                    buddyListNew.ApplicationID = this.ApplicationID;
                    buddyListNew.Update();
                    
                    //Invite pending user
                    base.InviteMember(userToInvite);
                    //Send new invitation mail to pending user
                    try
                    {
                        // The invite above calls the base method directly, bypassing the override,
                        // so the pending user gets only this new-invitation mail and no reminder.
                        m_SendInviteNewMail(userToInvite, strEmailMessage);
                    }
                    catch (Exception)
                    {
                        // If the mail cannot be sent, undo the invitation: remove the user from this
                        // group, save the group, then remove the user.
                        m_nlog.Error("Cleaning up new user and group");
                        //Clean up new buddylist and user
                        RemoveUserFromGroup(userToInvite);
                        Update();
                        userToInvite.Remove();
                        userToInvite.Update();
                        // Rethrowing sends the mail failure on to the outer catch, which logs it
                        // and passes it to the caller.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the method, including the rethrown mail error, is logged here
                // and then thrown to the caller.
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }
            // Exit is logged only when no exception escaped.
            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// Invite member to BuddyList. Send email reminder if the member has a valid e-mail.
        /// </summary>
        /// <param name="userToInvite">GateUser to Invite</param>
        public override void InviteMember(GateUser userToInvite)
        {
            m_nlog.Trace("Enter buddyList = {0}, userToInvite = {1}", this, userToInvite);
            try
            {
                // A pending invitation from the base method is only logged, and execution goes on
                // to the reminder below, so the reminder is sent again even if the user was
                // already invited.
                base.InviteMember(userToInvite);
                m_nlog.Info("Invited ok");
            }
            catch(Online.InvitePendingException ex)
            {
                m_nlog.InfoException(ex.Message, ex);
            }
            string strEmail = userToInvite.Email;
            // Users without a valid address are still invited but get no mail.
            if (User.IsValidEmail(strEmail) == true)
            {
                m_SendInviteReminderMail(strEmail);
            }
            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// E-mail reminder for invite
        /// </summary>
        /// <param name="strEmailAddress">Email to remind of invitation</param>
        private void m_SendInviteReminderMail(string strEmailAddress)
        {
            try
            {
                // If the owner's email is invalid, the EmailInviter field carries the owner's
                // username instead.
                string email = Owner.Email;
                if (User.IsValidEmail(email) == false)
                    email = Owner.Username;

                NameValueCollection collection = new NameValueCollection();
                collection.Add("UsernameInviter", Owner.Username);
                collection.Add("EmailInviter", email);
                collection.Add("ApplicationID", this.ApplicationID.ToString());

                // SMTP settings are looked up per application, so each application can send
                // through its own server.
                Privitix.Mail.SMTPSettings settings = Privitix.Mail.MailSettingsFactory.GetSMTPSettings(this.ApplicationID);
                Privitix.Mail.MailSender.SendMail(strEmailAddress, collection, Privitix.Mail.MailTemplates.InviteReminder, settings);
                m_nlog.Info("InviteReminder mail sent: Inviter = {0}, To = {1}, AppId = {2}", Owner.Username, strEmailAddress, this.ApplicationID);
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // Only SmtpException is swallowed here, so any other failure reaches
                // InviteMember's caller.
                m_nlog.InfoException(ex.Message, ex);
            }

        }

        /// <summary>
        /// E-mail new invitation, for registering and confirm email.
        /// </summary>
        /// <param name="userToInvite">User to recieve e-mail</param>
        /// <param name="strEmailMessage">Message to include</param>
        private void m_SendInviteNewMail(User userToInvite, string strEmailMessage)
        {
            // The user's ID goes into the mail only in its encrypted form, as the InvitedUserId
            // field.
            m_nlog.Trace("Enter userToInvite = {0}, strEmailMessage = {1}",userToInvite,strEmailMessage);
            // Encrypt userid and pass in mail
            string strTempID = Privitix.DAO.DAOBase.EncryptID(userToInvite.ID);

            // Send invite
            NameValueCollection collection = new NameValueCollection();
            collection.Add("UsernameInviter", Owner.Username);
            // Unlike the reminder mail, an invalid owner email is replaced by an empty string
            // rather than the username.
            string email = Owner.Email;
            if (User.IsValidEmail(email) == false)
                email = string.Empty;
            collection.Add("EmailInviter", email);
            collection.Add("InvitedUserId", strTempID);
            collection.Add("Message", strEmailMessage);
            collection.Add("ApplicationID", this.ApplicationID.ToString());

            Privitix.Mail.SMTPSettings settings;
            try
            {
                // Loading the settings is inside the try, so a failure to get them is treated the
                // same as a failure to send.
                settings = Privitix.Mail.MailSettingsFactory.GetSMTPSettings(this.ApplicationID);
                Privitix.Mail.MailSender.SendMail(userToInvite.Email, collection, Privitix.Mail.MailTemplates.InviteNew, settings);
                m_nlog.Info("Invite e-mail sent to = {0}", userToInvite.Email);
            }
            catch (Exception ex)
            {
                // The exception is rethrown so InviteByEmail reports the failure and undoes
                // any pending user it created.
                m_nlog.Error("Faild to send Invite new Email.");
                throw ex;
            }

            
            // Reached only when the mail was sent, since every failure above is rethrown.
            m_nlog.Trace("Exit");
        }
    }
}
