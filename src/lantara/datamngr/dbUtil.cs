using System;
using System.Data;
using System.IO;

namespace lantara.datamngr
{
	public class CRole
	{
		public string Name;
		public bool IsDataModifier;
	}

	public class CUser
	{
		public string Name;
		public CRole Role;
	}

	/// <summary>
	/// The data manager's database: a DataSet kept as an XML file (with its schema) holding the
	/// tables Users(Name, Password, Role), Roles(Name, IsDataModifier) and
	/// Changes(File, Handle, Tag, OldValue, NewValue, User, Time). Its path is the setting
	/// Last/Database; by default the datamngr.xml shipped beside the plug-in.
	/// </summary>
	public static class dbUtil
	{
		public enum SqlMethod { Process, Direct };

		/// <summary>
		/// The grid's handle column: the block's handle as a decimal number.
		/// </summary>
		public const string DmColumnHandle = "Handle";

		public static CUser CurrentUser { get; set; }

		/// <summary>
		/// The setting Last/SqlMethod; Process when none is saved.
		/// </summary>
		public static SqlMethod CurrentSqlMethod
		{
			get
			{
				SqlMethod method;
				if (Enum.TryParse(Option.GetLast("SqlMethod"), true, out method))
					return method;
				return SqlMethod.Process;
			}
			set { Option.SetLast("SqlMethod", value.ToString()); }
		}

		internal static string DatabaseFile
		{
			get
			{
				string sFile = Option.GetLast("Database");
				if (string.IsNullOrEmpty(sFile))
					sFile = Path.Combine(Path.GetDirectoryName(typeof(dbUtil).Assembly.Location), "datamngr.xml");
				return sFile;
			}
		}

		private static DataSet Open()
		{
			DataSet ds = new DataSet();
			ds.ReadXml(DatabaseFile, XmlReadMode.ReadSchema);
			return ds;
		}

		/// <summary>
		/// The user with this name and password, with the role; null when there is none.
		/// </summary>
		internal static CUser Login(string sName, string sPassword)
		{
			try
			{
				DataSet ds = Open();
				foreach (DataRow drUser in ds.Tables["Users"].Rows)
				{
					if (!su.Equals(dm.GetValue(drUser, "Name"), sName) || dm.GetValue(drUser, "Password") != sPassword)
						continue;
					CUser user = new CUser();
					user.Name = dm.GetValue(drUser, "Name");
					user.Role = new CRole();
					user.Role.Name = dm.GetValue(drUser, "Role");
					foreach (DataRow drRole in ds.Tables["Roles"].Rows)
					{
						if (su.Equals(dm.GetValue(drRole, "Name"), user.Role.Name))
							user.Role.IsDataModifier = su.String2Bool(dm.GetValue(drRole, "IsDataModifier"));
					}
					return user;
				}
			}
			catch (Exception ex)
			{
				gc.DebugError(ex, "dbUtil.Login " + DatabaseFile);
			}
			return null;
		}

		/// <summary>
		/// Records a changed value with the current user and the time, and saves the database.
		/// </summary>
		public static void ChangedField(string sFile, long lHandle, string sTag, string sOldValue, string sNewValue)
		{
			try
			{
				DataSet ds = Open();
				DataRow dr = ds.Tables["Changes"].NewRow();
				dr["File"] = sFile;
				dr["Handle"] = lHandle;
				dr["Tag"] = sTag;
				dr["OldValue"] = sOldValue;
				dr["NewValue"] = sNewValue;
				dr["User"] = CurrentUser == null ? "" : CurrentUser.Name;
				dr["Time"] = DateTime.Now;
				ds.Tables["Changes"].Rows.Add(dr);
				ds.WriteXml(DatabaseFile, XmlWriteMode.WriteSchema);
			}
			catch (Exception ex)
			{
				gc.DebugError(ex, "dbUtil.ChangedField " + DatabaseFile);
			}
		}
	}
}
