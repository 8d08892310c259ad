/*
 * A plain property bag for one driver node: text fields plus a parsed Version, with no logic or
 * validation.
 */
using System;
using LiteDB;


namespace CalmeRel.Models
{
	public class DriverNode
	{
		public string InfFile { get; set; }
		public string InfSection { get; set; }
		public string ProviderName { get; set; }
		public string DriverDescription { get; set; }
		public string ManufacturerName { get; set; }
		public string DriverDate { get; set; }
		public Version DriverVersion { get; set; }
		public string DriverNodeRank { get; set; }
		public string DriverNodeFlags { get; set; }
	}
}
