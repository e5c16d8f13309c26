using System;

namespace Privitix.Directory
{
	public class AdministratorGroup : Group
	{
		/// <summary>
		/// Creates a new grouprights
		/// </summary>
		public static void CreateGroupRights()
		{
			GroupRights groupRights = null;
			string strName = null;

			groupRights = new GroupRights();

			for (int i = 0; ; i++)
			{
				switch (i)
				{
					case 0:
						strName = Group.GroupRightMember;
						break;
					default:
						strName = null;
						break;
				}
				if (strName == null)
				{
					break;
				}

				try
				{
					groupRights.LoadByNamespaceAndName(Group.RightsNamespace, strName);
				}
				catch (Privitix.Directory.DAO.GroupRightsNotFoundException)
				{
					groupRights = new GroupRights();
					groupRights.Name = strName;
					groupRights.Namespace = Group.RightsNamespace;
					groupRights.Update();
				}
			}
		}

		/// <summary>
		/// Adds a User to the group
		/// If the user is new, the user will be created. 
		/// Use this to initialize administrators for example.
		/// </summary>
		/// <param name="user">The User to be added.</param>
		public override void AddUser(User user)
		{
			// A new user is saved first so that it has an id before membership is written.
			if (user.IsNew)
				user.Update();

			Rights rights = new Rights();
			rights.DataRights = GroupRights.GetRights(Group.RightsNamespace, Group.GroupRightMember);
			rights.AdminRights = AdminRights.GetRights(Group.RightsNamespace, DAO.AdminRight.Member);

			base.AddUser(user, rights);
		}

		/// <summary>
		/// The user is added with Member rights before the given rights are validated. An
		/// unsupported right therefore throws after the user is already in the group.
		/// </summary>
		public override void AddUser(User user, GroupRights rights)
		{
			AddUser(user);
			SetGroupRightsToUser(user, rights);
		}

		/// <summary>
		/// This method not valid for administrator group. 
		/// There always has to be an administrator for the Application.
		/// </summary>
		public override void RemoveUserFromGroup(User user)
		{
			throw new NotImplementedException("This method is not allowed for admin group, User RemoveUserFromGroup(User userToRemove, User userThatRemoves) instead");
		}

		/// <summary>
		/// Removes a User from the group
		/// If the user is the only administrator, a exception will be thrown.
		/// </summary>
		/// <param name="user">The User to be removed.</param>
		/// <param name="userRemoving">The User that removes the user, for logging reasons</param>
		public override void RemoveUserFromGroup(User user, User userRemoving)
		{
			RemoveUserFromGroup(user, userRemoving, false);
		}

		/// <param name="bForce">Ignore lastadmin check. Used by SiteAdmin only</param>
		public void RemoveUserFromGroup(User user, User userRemoving, bool bForce)
		{
			// A group that has not been saved throws, and a user who is not a member is silently
			// ignored.
			if (!this.IsNew)
			{
				if (this.IsInGroup(user))
				{
					// Removal proceeds unless the check below runs and finds one member or fewer.
					// bForce skips the check entirely.
					bool isLast = true;

					if (!bForce)
					{
						Application app = Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", this.ApplicationID) as Application;

						// Check if not sitadmin
						if (app.GetType().FullName != "WelmeRel.SiteAdminApplication.SiteAdminApplication")
						{

							UserCollection ucColl = new UserCollection();
							ucColl.LoadByGroup(this);
							isLast = (ucColl.Count > 1);
						}
					}

					if (isLast)
						base.RemoveUserFromGroup(user, userRemoving);
					else
					{
						// Cannot remove last administrator of an application
						throw new PrivitixApplicationException(
							string.Format("Can not remove the last administrator in application ID = {0}", this.ApplicationID),
							PrivitixApplicationException.PredefinedLangKeys.EX_PRIVITIXAPPLICATIONEXCEPTION_REMOVE_ADMIN);
					}
				}
			}
			else
			{
				throw new InvalidOperationException("You have to call update before inserting an administrator.");
			}

		}

		/// <summary>
		/// Sets the GroupRights to the User
		/// </summary>
		/// <param name="user">The User</param>
		/// <param name="groupRights">
		/// The GroupRights, that have to be supported by the Group.
		/// </param>
		override public void SetGroupRightsToUser(User user, GroupRights groupRights)
		{
			validateGroupRights(groupRights);
			base.SetGroupRightsToUser(user, groupRights);
		}

		/// <summary>
		/// Checks so the groupRights are supported by group
		/// </summary>
		/// <param name="groupRights"></param>
		private void validateGroupRights(GroupRights groupRights)
		{
			bool bOK = false;

			// Only the Member right in the group rights namespace is accepted. Anything else
			// throws GroupRightsNotSupportedByGroup.
			if (groupRights.Namespace == Group.RightsNamespace)
			{
				if (groupRights.Name == Group.GroupRightMember)
					bOK = true;
			}

			if (!bOK)
				throw new GroupRightsNotSupportedByGroup(groupRights.Namespace + "." + groupRights.Name + " is not supported by this group");
		}

	}
}
