using System;
using System.Runtime.Serialization;

namespace Trace.Clients
{
	internal sealed class BinaryFormatterHelper : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Records is mapped to its own namespace first; any other name from
			// LandaRen.Tracker.Lib then moves to the Trace.Clients root.
			typeName = typeName.Replace("LandaRen.Tracker.Records"	, "Trace.Clients.Tracker.Records");
			typeName = typeName.Replace("LandaRen.Tracker.Lib"		, "Trace.Clients");

			//	Field.cs in Trace.Clients.dll will serialize a FieldValue object, but FieldValue.cs 
			//	is only located in Trace.Common.dll
			if (typeName.Contains("LandaRen.Core.CustomFields"))
			{
				typeName  = typeName.Replace("LandaRen.Core.CustomFields", "Trace.Common.CustomFields");
				// Type.GetType searches only the calling assembly and mscorlib for a name without
				// an assembly, so Trace.Common is appended.
				typeName += ", Trace.Common";
			}

			// assemblyName is ignored. This returns null when no type matches the rewritten name.
			return Type.GetType(typeName);
		}
	}
}
