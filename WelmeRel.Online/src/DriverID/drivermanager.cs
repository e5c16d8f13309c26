/*
 * Assigns and removes a vehicle's default driver over a time range by rewriting the manual
 * "_driver" virtual track statuses on the vehicle's track infos. SetDefaultDriver first detaches
 * the driver from other vehicles through m_ClearDefaultDriver. It then clears other drivers from
 * each of the vehicle's tracks and writes the new pairing. ClearDefaultDriver only detaches. Both
 * end by signalling a track-dirty event for each affected driver. GetDriverRule chooses the
 * evaluator ID stored on new statuses.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Event;
using WelmeRel.Online.VirtualTrack;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Tracks;
using Privitix.ObjectEvent;
using Privitix.Nmea;

namespace WelmeRel.Online.DriverID
{
	public class DriverManager
	{
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public void SetDefaultDriver(int iApplicationID, int iVehicleID, int iDriverID, DateTime dtFrom, DateTime dtTo)
		{
			
			// Resolved once and written to every status created below. It can be 0 when the
			// application has neither a driver template nor a matching evaluator.
			int iEventExpressionEvaluatorID = GetDriverRule(iApplicationID);
			
			List<int> lstOtherDriverID = new List<int>(
				new VirtualTrackStatusReader().GetChildUserIDByParent(iVehicleID, dtFrom, dtTo));

			// The new driver joins the list so it is skipped when clearing and still notified at
			// the end. The list therefore always has at least one entry.
			if (!lstOtherDriverID.Contains(iDriverID))
			{
				lstOtherDriverID.Add(iDriverID);
			}

			List<int> lstOtherVehicleID = new List<int>(
				new VirtualTrackStatusReader().GetParentUserIDByChild(iDriverID, dtFrom, dtTo));

			foreach (int iParentUserID in lstOtherVehicleID)
			{
				// The target vehicle is skipped here because the loop below handles its tracks.
				if (iParentUserID != iVehicleID)
				{
					// Clear driver assignment to other users.
					m_ClearDefaultDriver(iParentUserID, iDriverID, dtFrom, dtTo);
				}
			}

			List<TrackInfoBag> lstTrackInfo = new List<TrackInfoBag>(
				new TrackInfoReader().GetTrackInfoByUser(new int[] { iVehicleID }, dtFrom, dtTo));

			foreach (TrackInfoBag oTrackInfoBag in lstTrackInfo)
			{
				// Each track info commits in its own transaction. A failure on a later track
				// leaves earlier tracks already changed.
				using (AutoTransaction oTransaction = new AutoTransaction())
				{
					TrackInfo oTrackInfo = new TrackInfo();
					oTrackInfo.LoadByID(oTrackInfoBag.ID);

					VirtualTrackStatusWriter oStatus = null;

					// Clear previous or other driver(s)...
					foreach(int iDrvID in lstOtherDriverID)
					{
						// Clear track info
						if (iDrvID != iDriverID)
						{
							VirtualTrackStatusWriter.ClearVirtualTrackStatus(oTrackInfoBag.ID, iDrvID, "_driver", VirtualTrackKind.Manual);
							VirtualTrackStatusWriter.SetDirty(oTrackInfoBag.ID, iDrvID, "_driver");
							VirtualTrackStatusWriter.Clear(oTrackInfoBag.ID, iDrvID, "_driver");
						}
					}

					// Set the new driver...
					oStatus = new VirtualTrackStatusWriter();
					// Load looks for an existing status for this track, vehicle, driver, category
					// and evaluator. An ID of 0 means none was found, so the fields of a new row
					// are filled in.
					oStatus.Load(oTrackInfoBag.ID, iVehicleID, iDriverID, "_driver", iEventExpressionEvaluatorID);
					if (0 == oStatus.ID)
					{
						oStatus.ParentTrackInfoID = oTrackInfoBag.ID;
						oStatus.ParentUserID = iVehicleID;
						oStatus.ChildUserID = iDriverID;
						oStatus.TrackCategoryID = "_driver";
						oStatus.Kind = VirtualTrackKind.Manual;
						oStatus.EventExpressionEvaluatorID = iEventExpressionEvaluatorID;
					}
					// CleanCount is reset to 0 for both new and existing statuses.
					oStatus.CleanCount = 0;
										   
					oStatus.Update();

					oTransaction.Commit();
				}
			}

			// Notify other drivers about the new driver status.
			if (lstOtherDriverID.Count > 0)
			{
				foreach (int iUserID in lstOtherDriverID)
				{
					// Each failed signal is logged and the loop carries on, so one driver's
					// failure does not block notices to the rest.
					try
					{
						new ObjectEventManager().Signal(new UserTrackEventPublisher(iUserID), UserTrackEventPublisher.USER_TRACK_DIRTY, new UserTrackEventPublisher.UserTrackDirtyArgument(iUserID, dtFrom, dtTo));
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException(ex.GetType().ToString(), ex);
					}
				}
			}

			// Copies the vehicle's track point and device activity onto the driver user so the
			// driver shows the vehicle's latest position. A failure here is logged and does not
			// undo the track changes already committed.
			try
			{
				GateUser gateUser = new GateUser();
				gateUser.LoadByID(iVehicleID);

				GateUser gateUser2 = new GateUser();
				gateUser2.LoadByID(iDriverID);
				gateUser2.TrackPoint = gateUser.TrackPoint;
				gateUser2.DeviceActivity = gateUser.DeviceActivity;
				gateUser2.Update();
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error setting driver position to latest vehicle position");
			}
		}

		public void ClearDefaultDriver(int iApplicationID, int iVehicleID, int iDriverID, DateTime dtFrom, DateTime dtTo)
		{
			// Get other drivers from time period.
			List<int> drivers = new List<int>(
				new VirtualTrackStatusReader().GetChildUserIDByParent(iVehicleID, dtFrom, dtTo));

			// The vehicle's other drivers are collected only to be notified. Their statuses are
			// left as they are.
			if (!drivers.Contains(iDriverID))
			{
				drivers.Add(iDriverID);
			}

			// Get other vehicle from time period.
			List<int> vehicles = new List<int>(
				new VirtualTrackStatusReader().GetParentUserIDByChild(iDriverID, dtFrom, dtTo));

			// Unlike SetDefaultDriver, no vehicle is skipped. iVehicleID itself is also cleared
			// when the status reader returns it for this driver.
			foreach (int iParentUserID in vehicles)
			{
				// Clear driver assignment to other users.
				m_ClearDefaultDriver(iParentUserID, iDriverID, dtFrom, dtTo);
			}

			// Notify other drivers about the new driver status.
			if (drivers.Count > 0)
			{
				foreach (int iUserID in drivers)
				{
					try
					{
						new ObjectEventManager().Signal(new UserTrackEventPublisher(iUserID), UserTrackEventPublisher.USER_TRACK_DIRTY, new UserTrackEventPublisher.UserTrackDirtyArgument(iUserID, dtFrom, dtTo));
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException(ex.GetType().ToString(), ex);
					}
				}
			}
		}

		/// <summary>
		/// Removes one driver's "_driver" status from every track info of one vehicle in the range
		/// and marks it dirty, with one transaction per track info.
		/// </summary>
		void m_ClearDefaultDriver(int iVehicleID, int iDriverID, DateTime dtFrom, DateTime dtTo)
		{
			List<TrackInfoBag> lstTrackInfo = new List<TrackInfoBag>(
				new TrackInfoReader().GetTrackInfoByUser(iVehicleID, dtFrom, dtTo));

			foreach (TrackInfoBag oTrackInfoBag in lstTrackInfo)
			{
				using (AutoTransaction oTransaction = new AutoTransaction())
				{
					VirtualTrackStatusWriter oStatus = new VirtualTrackStatusWriter();
					VirtualTrackStatusWriter.Clear(oTrackInfoBag.ID, iDriverID, "_driver");
					VirtualTrackStatusWriter.ClearVirtualTrackStatus(oTrackInfoBag.ID, iDriverID, "_driver", VirtualTrackKind.Manual);
					VirtualTrackStatusWriter.SetDirty(oTrackInfoBag.ID, iDriverID, "_driver");

					oTransaction.Commit();
				}
			}
		}

		/// <summary>
		/// Prefers the first application evaluator that has a DriverIDExpression and is not the
		/// DriverRule_001 template instance. If there is none, it falls back to the template's
		/// ObjectID, or to 0 when there is no template. Example: with template ObjectID 12 and
		/// evaluators 12 and 30 both holding driver expressions, the result is 30; with only
		/// evaluator 12, the result is 12.
		/// </summary>
		public int GetDriverRule(int iApplicationID)
		{
			int iEventExpressionEvaluatorID = 0;

			var template = (new Privitix.Templating.TemplateManager()).GetTemplateByGuidAndParent(
				Privitix.Templating.TemplateLib.EventRules.DriverRule_001.ObjectGuid, iApplicationID);

			int iApplicationDriverTemplateID = (template != null ? template.ObjectID : 0);

			List<EventExpressionEvaluator> lstEventExpressionEvaluator = new List<EventExpressionEvaluator>(new EventExpressionEvaluatorReader().GetByApplication(iApplicationID));
			foreach (var evaluator in lstEventExpressionEvaluator)
			{
				if (evaluator.ID != iApplicationDriverTemplateID && evaluator.Expressions.Exists(exp => exp is DriverIDExpression))
				{
					iEventExpressionEvaluatorID = evaluator.ID;
					break;
				}
			}

			return (iEventExpressionEvaluatorID > 0 ? iEventExpressionEvaluatorID : iApplicationDriverTemplateID);
		}
	}
}
