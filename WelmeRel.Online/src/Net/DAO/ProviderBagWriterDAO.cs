/*
 * Writes a ProviderBag into message_provider by first filling the row with the bag's ID, setting
 * the bag's columns, then calling Update. Afterwards the bag takes its msg_prov_id and created
 * values from the DAO.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Online.Net.DAO
{
	public class ProviderBagWriterDAO : DAOItem
	{
		public ProviderBagWriterDAO() : base("message_provider")
		{
		}

		public override void LoadByID(int iID)
		{
			throw new NotImplementedException("ProviderBagWriterDAO.LoadByID() The method or operation is not implemented.");
		}

		public void Write(ProviderBag bag)
		{
			string strSql = "SELECT * FROM message_provider WHERE msg_prov_id = " + bag.ID;
			Fill(strSql);
			// A non-zero ID with no matching row is an error; for example, ID 42 missing throws.
			// ID 0 goes ahead with nothing loaded.
			if(IsBaseEmpty && bag.ID != 0) { throw new Privitix.DAO.NotFoundException(string.Format("Provider with database ID {0} not found.", bag.ID)); }

			SetString("bo_type", bag.BoType);
			SetString("msg_prov_name", bag.Name);
			SetBool("enabled", bag.Enabled);
			SetInteger("type_id", bag.TypeID);
			SetString("url", bag.Url);
			SetString("username", bag.Username);
			SetString("password", bag.Password);
			SetInteger("call_interval", bag.CallInterval);
			SetLong("custom_long", bag.CustomLong);
			SetString("custom_string", bag.CustomString);
			SetInteger("call_timeout", bag.Timeout);

			Update();

			// ID and created time are read back only after Update, so the bag gets the values the
			// DAO holds once the write is done.
			bag.SetID(GetInteger("msg_prov_id"));
			bag.SetCreated(GetUtcDateTime("created"));
		}
	}
}
