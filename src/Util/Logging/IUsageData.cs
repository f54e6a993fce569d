/*
 * Supplies usage data as a dictionary of named values.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace AudioNote.Util.Logging
{
	internal interface IUsageData
	{
		Dictionary<string, object> GetUsageData();
	}
}
