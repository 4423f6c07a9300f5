/*
 * Fixed values for talking to Avizo/Amira: default port, result file name, length unit, CSV
 * separator, and TCL command templates whose numbered placeholders are filled by string
 * formatting.
 */
using Fei.Types;

namespace Maps.AvizoBridge.Plugin.Interoperability
{
	public class AvizoConstants
	{
		public const int DefaultAvizoPort = 7175;
		public const string SitesFileName = "sites.csv";
		public static readonly LinearUnit DefaultUnit = LinearUnit.Nanometers;
		public const char SeparatorCsvFile = ',';


		public class TCLCommands
		{
			public const string GetVisibleItems = "set s [all -visible]; app send $s {0} {1};";
			public const string DefineExchangeDirectory = "global _MAPS_shared_directory\n set _MAPS_shared_directory [file normalize {0}];";
			public const string DefineMapsIpPortNumber = "global _MAPS_ip_address\nglobal _MAPS_port_number\n set _MAPS_ip_address {0}\n set _MAPS_port_number {1}\n";
			/// <summary>
			/// Built at runtime because it embeds the default unit's abbreviation. {1} and {2} set
			/// the box extents and {4} is the image path. The reply sends the voxel size to the
			/// address and port set by DefineMapsIpPortNumber.
			/// </summary>
			public static readonly string SendImageCommand ="set l [load -unit " + DefaultUnit.Abbreviation + " {0} +box 0 {1} 0 {2} 0 1 +mode {3} [file normalize {4}]]; $l select; set v [$l Voxelsize getValue]; $l deselect; app send $v $_MAPS_ip_address $_MAPS_port_number;";
			public const string RemoveAllCommand = "remove -all";
		}
	}
}
