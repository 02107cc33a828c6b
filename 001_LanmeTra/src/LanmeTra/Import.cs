using System;
using System.IO;
using LanraVia.Db;
using LanraVia.Tiles;
using LanraVia.Xml;

namespace LanmeTra
{
	/// <summary>
	/// Imports a file into a table of a database: a .qmz map becomes a map record, any other file is
	/// read as GPX and its marks of the table's datatype are added to the table.
	/// </summary>
	public static class Import
	{
		/// <summary>
		/// result gets the text to show: what was imported, or the error.
		/// </summary>
		public static void ImportFile(Categorie cat, EnumsConsts.eDatatypes datatype, ViewModel viewmodel, string file, Action<string> result)
		{
			string message;
			try
			{
				if (cat == null || cat.Id == 0)
					message = "no table selected";
				else if (file.ToLower().EndsWith(".qmz"))
					message = ImportQmz(cat, viewmodel, file);
				else
					message = ImportGpx(cat, datatype, viewmodel, file);
			}
			catch (Exception ex)
			{
				message = ex.Message;
			}
			if (result != null)
				result(message);
		}

		static string ImportGpx(Categorie cat, EnumsConsts.eDatatypes datatype, ViewModel viewmodel, string file)
		{
			var gpx = new Gpx(new FileStream(file, FileMode.Open, FileAccess.Read));
			if (gpx.Marks == null)
				return gpx.Error ?? ("no gpx data in\n" + Path.GetFileName(file));

			int count = 0, skipped = 0;
			foreach (var mex in gpx.Marks)
			{
				// A table holds one datatype; marks of other types stay out.
				if (mex.Datatype != datatype)
				{
					skipped++;
					continue;
				}
				mex.Viewmodel = viewmodel;
				mex.Mark.IdCat = cat.Id;
				mex.Save(true);
				count++;
			}

			string message = string.Format("{0} imported from\n{1}", DbHelper.CountRecords(datatype, count), Path.GetFileName(file));
			if (skipped > 0)
				message += "\n" + DbHelper.CountRecords(EnumsConsts.eDatatypes.Record, skipped) + " of other types skipped";
			if (gpx.Error != null)
				message += "\n" + gpx.Error;
			return message;
		}

		static string ImportQmz(Categorie cat, ViewModel viewmodel, string file)
		{
			MapItem map;
			// The map's description is read from the archive; an encrypted map must match the key.
			try
			{
				using (var qmz = new QmzManager(new FileStream(file, FileMode.Open, FileAccess.Read), null, App.Settings.QmzKey, (mess) => true))
					map = qmz.MapInfo;
			}
			catch (NullReferenceException)
			{
				// QmzManager fails this way when the archive holds no map description.
				return "no map info in\n" + Path.GetFileName(file);
			}

			map.Id = 0;
			map.IdCat = cat.Id;
			map.Url = file;
			if (string.IsNullOrWhiteSpace(map.Name))
				map.Name = Path.GetFileNameWithoutExtension(file);
			new MapEx(map, viewmodel).Save(true);

			return string.Format("{0} imported from\n{1}", DbHelper.CountRecords(EnumsConsts.eDatatypes.Map, 1), Path.GetFileName(file));
		}
	}
}
