/*
 * Keeps editable crate definitions in a ScriptableObject with an auto-incrementing ID counter and
 * lookups by ID or type. Export menu commands write the crate array wrapper to files under a path
 * relative to the working directory. CrateDataXml is the XML root type, which saves with
 * XmlSerializer and loads from a file or a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia.State
{
	public class CrateDataList : ScriptableObject
	{
		[SerializeField, ReadOnly]
		int autoIncrementId;

		public List<CrateStatic> crates;

		/// <summary>
		/// Pre-increments, so the first call on a fresh counter returns 1; the counter is
		/// serialized with the asset.
		/// </summary>
		public int GetNextId()
		{
			return ++autoIncrementId;
		}

		[ContextMenu("Export to Server Data XML")]
		public void exportToXml()
		{
			CrateDataXml xml = new CrateDataXml();
			xml.crates = new CrateData[crates.Count];
			
			xml.Save("../../server/data/exportedCrates.xml");
		}

		[ContextMenu("Export to Server Data JSON")]
		public void exportToJson()
		{
			CrateDataXml xml = new CrateDataXml();
			xml.crates = new CrateData[crates.Count];

			string exportedCrates = JsonUtility.ToJson(xml);

			using (FileStream fs = new FileStream("../../server/data/exportedCrates.json", FileMode.Create))
			using (StreamWriter writer = new StreamWriter(fs))
			{
				writer.WriteLine(exportedCrates);
				writer.Close();
			}
		}
		
		[ShowInInspector]
		public void UpdateRewards()
		{
		}

		/// <summary>
		/// Returns the first crate with the ID, or null.
		/// </summary>
		public CrateStatic Get(int id)
		{
			for (int i = 0; i < crates.Count; i++)
			{
				if (crates[i].ID == id)
					return crates[i];
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns null when no crate has the type.
		/// </summary>
		public CrateStatic Get(CrateType type)
		{
			return crates.FirstOrDefault(x => x.Type == type);
		}

		public CrateData[] GetCrateDataList()
		{
			CrateData[] crateData = new CrateData[crates.Count];
			
			return crateData;
		}
	}

	[XmlRoot("CrateDataList")]
	public class CrateDataXml
	{
		[XmlArray("Crates"), XmlArrayItem("Crate")]
		public CrateData[] crates;

		/// <summary>
		/// Ignores DTDs and sets no resolver, so a doctype and external references are not
		/// processed while reading.
		/// </summary>
		static XmlReaderSettings SafeReaderSettings()
		{
			return new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
		}

		/// <summary>
		/// FileMode.Create replaces any existing file.
		/// </summary>
		public void Save(string path)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CrateDataXml));
			using (FileStream fs = new FileStream(path, FileMode.Create))
			{
				xmlSerializer.Serialize(fs, this);
			}
		}


		/// <summary>
		/// FileMode.Open throws when the file does not exist.
		/// </summary>
		public static CrateDataXml Load(string path)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CrateDataXml));
			using (FileStream fs = new FileStream(path, FileMode.Open))
			using (XmlReader reader = XmlReader.Create(fs, SafeReaderSettings()))
			{
				return xmlSerializer.Deserialize(reader) as CrateDataXml;
			}
		}

		public static CrateDataXml LoadFromText(string text)
		{
			var xmlSerializer = new XmlSerializer(typeof(CrateDataXml));
			using (XmlReader reader = XmlReader.Create(new StringReader(text), SafeReaderSettings()))
			{
				return xmlSerializer.Deserialize(reader) as CrateDataXml;
			}
		}
	}
}
