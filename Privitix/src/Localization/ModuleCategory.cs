/*
 * A named category with a translation type and a list of module names, exported to JSON through
 * Json.Serialize.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Localization
{
	using Privitix.Serialization;
	using Jayrock.Json;
	using Jayrock.Json.Conversion;

	[Serialize]
	public class ModuleCategory : IJsonExportable
	{
		public ModuleCategory(String strName, CustomTranslationType type)
		{
			Name = strName;
			Client = type;
		}

		[Serialize]
		public String Name { get; set; }

		[Serialize]
		public CustomTranslationType Client { get; set; }

		List<String> m_modules;

		[Serialize]
		public List<String> Modules
		{
			get
			{
				// Created on first access, so callers and serialization never see a null list.
				if (m_modules == null)
				{
					m_modules = new List<string>();
				}

				return m_modules;
			}
		}

		public void AddModule(String strModule)
		{
			Modules.Add(strModule);
		}

		public void Export(ExportContext context, JsonWriter writer)
		{
			Json.Serialize(this, writer);
		}
	}
}
