/*
 * Checks the DataSet, array and folder helpers of SysUtil and SystemFunction by round trips and by
 * the state they leave behind. Each test builds its own DataSet from MakeDataSet, because several
 * tests change it, and AssertSameItems is the shared check that a DataSet came back intact. The
 * DataSet tests cover serializer pairs, computed-column expressions being taken off and put back,
 * conversion to ADO recordset XML and loading from an XML file; the rest cover array resizing and
 * folder and file creation.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using Xunit;

namespace Tiger.Common.Tests
{
    public class DataTests
    {
        /// <summary>
        /// The second row holds DBNull in name and sold so each path is checked to carry nulls, and
        /// sold starts as UnspecifiedLocal so a change of DateTimeMode can be seen.
        /// </summary>
        private static DataSet MakeDataSet()
        {
            DataSet ds = new DataSet("Shop");
            DataTable t = ds.Tables.Add("Items");
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Columns.Add("sold", typeof(DateTime)).DateTimeMode = DataSetDateTime.UnspecifiedLocal;
            t.Rows.Add(1, "pen", new DateTime(2024, 3, 1));
            t.Rows.Add(2, DBNull.Value, DBNull.Value);
            return ds;
        }

        /// <summary>
        /// Checks the first row's values and types, that the second row's null name stayed DBNull,
        /// and that sold is still typed DateTime rather than text.
        /// </summary>
        private static void AssertSameItems(DataSet ds)
        {
            DataTable t = ds.Tables["Items"];
            Assert.Equal(new object[] { 1, "pen", new DateTime(2024, 3, 1) }, t.Rows[0].ItemArray);
            Assert.Equal(DBNull.Value, t.Rows[1]["name"]);
            Assert.Equal(typeof(DateTime), t.Columns["sold"].DataType);
        }

        [Fact]
        public void DataSetsSurviveEachSerializePair()
        {
            // SerializeDataSet and SerializeDataSetBig share one deserializer; only the
            // SerializeDataSet2 pair is also asserted to keep the DataSet's name.
            AssertSameItems(SysUtil.DeserializeDataSet<DataSet>(SysUtil.SerializeDataSet(MakeDataSet())));
            AssertSameItems(SysUtil.DeserializeDataSet<DataSet>(SysUtil.SerializeDataSetBig(MakeDataSet())));
            DataSet back = SysUtil.DeserializeDataSet2<DataSet>(SysUtil.SerializeDataSet2(MakeDataSet()));
            Assert.Equal("Shop", back.DataSetName);
            AssertSameItems(back);
            int[] arr = SysUtil.DeserializeObject<int[]>(SysUtil.SerializeObject(new[] { 4, 5 }));
            Assert.Equal(new[] { 4, 5 }, arr);

            DataSet ds = MakeDataSet();
            // Passed by ref, and the mode must read Unspecified afterwards, where it was
            // UnspecifiedLocal before.
            SysUtil.ConvertDataSetDateTime(ref ds);
            Assert.Equal(DataSetDateTime.Unspecified, ds.Tables[0].Columns["sold"].DateTimeMode);
        }

        [Fact]
        public void ExpressionsAreTakenOffAndPutBack()
        {
            DataSet ds = MakeDataSet();
            ds.Tables[0].Columns.Add("twice", typeof(int), "id * 2");
            DataTable other = ds.Tables.Add("Other");
            other.Columns.Add("n", typeof(int));
            other.Columns.Add("m", typeof(int), "n + 1");

            // Other is passed as the table to leave alone, so its expression n + 1 stays and only
            // Items.twice is cleared, with its key built as table name, two underscores, column
            // name.
            Hashtable keys = SystemFunction.ClearDataSetExpression(ds, "Other");
            Assert.Equal(new[] { "Items__twice" }, SystemFunction.GetCollectionKeys(keys));
            Assert.Equal(new object[] { "id * 2" }, SystemFunction.GetCollectionValues(keys));
            Assert.Equal("", ds.Tables[0].Columns["twice"].Expression);
            Assert.Equal("n + 1", other.Columns["m"].Expression);
            // Assigning 7 only works because the expression is gone; once it is put back, twice
            // recomputes from id, so row 0 reads 1 * 2 = 2.
            ds.Tables[0].Rows[0]["twice"] = 7;

            SystemFunction.AddDataSetExpression(ds, keys, "Other");
            Assert.Equal(2, ds.Tables[0].Rows[0]["twice"]);
        }

        [Fact]
        public void DataSetBecomesAnAdoRecordset()
        {
            DataSet ds = MakeDataSet();
            ds.Tables[0].Rows[1]["name"] = "ink";
            // Recordset.xsl must be found when the test runs; the call with missing.xsl at the end
            // must throw.
            string xml = SystemFunction.ConvertDStoRS(ds, "shopdb", "Recordset.xsl");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // The four prefixes are the namespaces ADO's persisted rowset XML uses for schema,
            // data types, rowset attributes and rows.
            ns.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            ns.AddNamespace("dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
            ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            ns.AddNamespace("z", "#RowsetSchema");
            Assert.Equal("xml", doc.DocumentElement.Name);
            XmlNodeList types = doc.SelectNodes("/xml/s:Schema/s:ElementType/s:AttributeType", ns);
            Assert.Equal(3, types.Count);
            Assert.Equal("shopdb", types[0].Attributes["rs:baseCatalog"].Value);
            string[] expected = { "int", "string", "dateTime" };
            for (int i = 0; i < 3; i++)
                Assert.Equal(expected[i], types[i].SelectSingleNode("s:datatype/@dt:type", ns).Value);
            XmlNodeList rows = doc.SelectNodes("/xml/rs:data/z:row", ns);
            Assert.Equal(2, rows.Count);
            Assert.Equal("pen", rows[0].Attributes["name"].Value);
            Assert.Equal("2", rows[1].Attributes["id"].Value);
            Assert.Equal("ink", rows[1].Attributes["name"].Value);
            // Only the date part is fixed, so the time format the conversion writes is left open.
            Assert.StartsWith("2024-03-01", rows[0].Attributes["sold"].Value);

            Assert.ThrowsAny<Exception>(() => SystemFunction.ConvertDStoRS(MakeDataSet(), "shopdb", "missing.xsl"));
        }

        [Fact]
        public void LoadDataReadsAnXmlFile()
        {
            string file = Path.GetTempFileName();
            // The schema is written too so LoadData gets the column types back.
            MakeDataSet().WriteXml(file, XmlWriteMode.WriteSchema);
            DataSet ds = SystemFunction.LoadData(file);
            Assert.Equal("pen", ds.Tables["Items"].Rows[0]["name"]);
            File.Delete(file);
        }

        [Fact]
        public void ArraysGrowShrinkAndLoseElements()
        {
            // The second argument is a change in length: +1 appends a default 0, -1 drops the last
            // element, null with 2 gives two nulls, and 1 - 2 = -1 elements throws TigerException.
            Assert.Equal(new[] { 1, 2, 0 }, SysUtil.ExpandArray(new[] { 1, 2 }, 1));
            Assert.Equal(new[] { 1 }, SysUtil.ExpandArray(new[] { 1, 2 }, -1));
            Assert.Equal(new string[2], SysUtil.ExpandArray((string[])null, 2));
            Assert.Throws<TigerException>(() => SysUtil.ExpandArray(new[] { 1 }, -2));
            Assert.Equal(new[] { 1, 9 }, SysUtil.AddElementToArray(new[] { 1 }, 9));
            Assert.Equal(new[] { 1, 8, 9 }, SysUtil.AddElementToArray(new[] { 1 }, new[] { 8, 9 }));
            Assert.Equal(new[] { 1, 3 }, SysUtil.RemoveElementAtArray(new[] { 1, 2, 3 }, 1));
            // Removing index 0 from an empty array gives an empty array, not an exception.
            Assert.Empty(SysUtil.RemoveElementAtArray(new int[0], 0));
        }

        [Fact]
        public void FoldersAreMadeWhenMissing()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Both missing levels a and b must be created in one call.
            Assert.True(Directory.Exists(SysUtil.AcquireDir(Path.Combine(root, "a", "b")).FullName));
            DirectoryInfo di = SysUtil.AcquireDirOfFile(Path.Combine(root, "c", "d", "f.txt"));
            Assert.True(Directory.Exists(di.FullName));
            // The folder given back is the file's own folder d, made with c above it, while the
            // file itself is not created.
            Assert.Equal("d", di.Name);
            SystemFunction.CreateFolder(Path.Combine(root, "e"));
            // The second call on an existing folder must not throw.
            SystemFunction.CreateFolder(Path.Combine(root, "e"));
            Assert.True(Directory.Exists(Path.Combine(root, "e")));
            string file = Path.Combine(root, "e", "x.txt");
            Assert.False(SystemFunction.DiskFileExists(file));
            FileStream fs = File.Create(file);
            SysUtil.CloseStream(fs);
            // Closing a stream twice, and closing null, must not throw.
            SysUtil.CloseStream(fs);
            SysUtil.CloseStream(null);
            Assert.True(SystemFunction.DiskFileExists(file));
            Directory.Delete(root, true);
        }
    }
}
