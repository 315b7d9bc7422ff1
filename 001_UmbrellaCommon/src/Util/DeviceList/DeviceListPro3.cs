/*
 * Describes positional CSV rows for a device list: a data row of twenty-four untyped string
 * columns, and a header-shaped row with Id followed by sixteen more named columns. Every property
 * is bound by zero-based field index, never by header name, both through Index attributes on the
 * properties and through matching CsvHelper class maps. The -1 end index marks each binding as a
 * single field rather than a range. The maps repeat the attribute indexes one for one, so a moved
 * column has to be changed in both places to keep them in step.
 */
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System;

namespace Umbrella.Common.Util.DeviceList
{
	/// <summary>
	/// Holds one data row as raw text; field N of a line lands in ColumnN at index N-1, so the
	/// fifth field goes to Column5 at index 4. Fields after the twenty-fourth have no property.
	/// </summary>
	public class DeviceListPro3
	{
		[Index(0, -1)]
		public string Column1 { get; set; }

		[Index(1, -1)]
		public string Column2 { get; set; }

		[Index(2, -1)]
		public string Column3 { get; set; }

		[Index(3, -1)]
		public string Column4 { get; set; }

		[Index(4, -1)]
		public string Column5 { get; set; }

		[Index(5, -1)]
		public string Column6 { get; set; }

		[Index(6, -1)]
		public string Column7 { get; set; }

		[Index(7, -1)]
		public string Column8 { get; set; }

		[Index(8, -1)]
		public string Column9 { get; set; }

		[Index(9, -1)]
		public string Column10 { get; set; }

		[Index(10, -1)]
		public string Column11 { get; set; }

		[Index(11, -1)]
		public string Column12 { get; set; }

		[Index(12, -1)]
		public string Column13 { get; set; }

		[Index(13, -1)]
		public string Column14 { get; set; }

		[Index(14, -1)]
		public string Column15 { get; set; }

		[Index(15, -1)]
		public string Column16 { get; set; }

		[Index(16, -1)]
		public string Column17 { get; set; }

		[Index(17, -1)]
		public string Column18 { get; set; }

		[Index(18, -1)]
		public string Column19 { get; set; }

		[Index(19, -1)]
		public string Column20 { get; set; }

		[Index(20, -1)]
		public string Column21 { get; set; }

		[Index(21, -1)]
		public string Column22 { get; set; }

		[Index(22, -1)]
		public string Column23 { get; set; }

		[Index(23, -1)]
		public string Column24 { get; set; }
	}

	/// <summary>
	/// Reads the header-shaped row positionally, from Id at field 0 to Pro4 at field 16, seventeen
	/// bound positions in all.
	/// </summary>
	public class DeviceListPro3Header
	{
		[Index(0, -1)]
		public string Id { get; set; }

		[Index(1, -1)]
		public string Eur { get; set; }

		[Index(2, -1)]
		public string Fre { get; set; }

		[Index(3, -1)]
		public string Ger { get; set; }

		[Index(4, -1)]
		public string Ita { get; set; }

		[Index(5, -1)]
		public string Spa { get; set; }

		[Index(6, -1)]
		public string Por { get; set; }

		[Index(7, -1)]
		public string Bra { get; set; }

		[Index(8, -1)]
		public string Dut { get; set; }

		[Index(9, -1)]
		public string Nor { get; set; }

		[Index(10, -1)]
		public string Swe { get; set; }

		[Index(11, -1)]
		public string Dan { get; set; }

		[Index(12, -1)]
		public string Fin { get; set; }

		[Index(13, -1)]
		public string Rus { get; set; }

		[Index(14, -1)]
		public string Chn { get; set; }

		[Index(15, -1)]
		public string Jpn { get; set; }

		[Index(16, -1)]
		public string Pro4 { get; set; }
	}

	/// <summary>
	/// When registered with a CsvHelper reader or writer, this map supplies the bindings for
	/// DeviceListPro3 in place of attribute discovery.
	/// </summary>
	public sealed class DeviceListPro3CsvMap : ClassMap<DeviceListPro3>
	{
		public DeviceListPro3CsvMap()
		{
			// Index(0, -1) binds Column1 to the first field alone; each following line shifts both
			// the property number and the index by one.
			Map(m => m.Column1).Index(0, -1);
			Map(m => m.Column2).Index(1, -1);
			Map(m => m.Column3).Index(2, -1);
			Map(m => m.Column4).Index(3, -1);
			Map(m => m.Column5).Index(4, -1);
			Map(m => m.Column6).Index(5, -1);
			Map(m => m.Column7).Index(6, -1);
			Map(m => m.Column8).Index(7, -1);
			Map(m => m.Column9).Index(8, -1);
			Map(m => m.Column10).Index(9, -1);
			Map(m => m.Column11).Index(10, -1);
			Map(m => m.Column12).Index(11, -1);
			Map(m => m.Column13).Index(12, -1);
			Map(m => m.Column14).Index(13, -1);
			Map(m => m.Column15).Index(14, -1);
			Map(m => m.Column16).Index(15, -1);
			Map(m => m.Column17).Index(16, -1);
			Map(m => m.Column18).Index(17, -1);
			Map(m => m.Column19).Index(18, -1);
			Map(m => m.Column20).Index(19, -1);
			Map(m => m.Column21).Index(20, -1);
			Map(m => m.Column22).Index(21, -1);
			Map(m => m.Column23).Index(22, -1);
			Map(m => m.Column24).Index(23, -1);
		}
	}

	/// <summary>
	/// Same role as the data-row map, for DeviceListPro3Header.
	/// </summary>
	public sealed class DeviceListPro3HeaderCsvMap : ClassMap<DeviceListPro3Header>
	{
		public DeviceListPro3HeaderCsvMap()
		{
			Map(m => m.Id).Index(0, -1);
			Map(m => m.Eur).Index(1, -1);
			Map(m => m.Fre).Index(2, -1);
			Map(m => m.Ger).Index(3, -1);
			Map(m => m.Ita).Index(4, -1);
			Map(m => m.Spa).Index(5, -1);
			Map(m => m.Por).Index(6, -1);
			Map(m => m.Bra).Index(7, -1);
			Map(m => m.Dut).Index(8, -1);
			Map(m => m.Nor).Index(9, -1);
			Map(m => m.Swe).Index(10, -1);
			Map(m => m.Dan).Index(11, -1);
			Map(m => m.Fin).Index(12, -1);
			Map(m => m.Rus).Index(13, -1);
			Map(m => m.Chn).Index(14, -1);
			Map(m => m.Jpn).Index(15, -1);
			// Pro4 sits at 16, after Id at 0 and the fifteen fields Eur through Jpn at 1 to 15.
			Map(m => m.Pro4).Index(16, -1);
		}
	}
}
