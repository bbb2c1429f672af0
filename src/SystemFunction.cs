/*
 * Static helpers for an ASP.NET application: value checks, date and string formatting, file and
 * URL checks, request details, mail sending, event logging, configuration flags, image thumbnails,
 * DataSet expression handling, and conversion of a DataSet into an ADO-style XML rowset. The
 * rowset path runs ConvertDStoRS through WriteADONamespaces, WriteSchemaElement, WriteSchema,
 * TransformData and HackADOXML over one XmlTextWriter. WriteSchema must run before TransformData
 * because it switches the columns to attribute mapping. Mail passes through a chain of SendMail
 * overloads that fill defaults from appSettings and end in the eleven-argument overload.
 * SaveCacheTable works with MakeCacheTable and GetConnectString to write rows under an id taken
 * from a stored procedure, while most other state comes from ConfigurationManager.AppSettings and
 * HttpContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Xml;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Collections;
using System.Data.SqlClient;
namespace Tiger.Common
{
    /// <summary>
    /// Holds only static members plus the nested MonthWeek struct; the public constructor does
    /// nothing, so an instance has no use.
    /// </summary>
    public sealed class SystemFunction
    {
	    public SystemFunction()
	    {
	    }
        /// <summary>
        /// 判断给定的字符串是否是一个数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(object value)
        {
            if (value == null)
                return false;
            // Matches an optional sign, digits and an optional fraction with at least one digit
            // after the point: "-12.5" and "+3" pass, while ".5", "1." and "1e3" fail. Non-string
            // values are tested through ToString, so a boxed double is judged by its
            // current-culture text.
            return Regex.IsMatch(value.ToString(), @"^[-+]?\d+(\.\d+)?$");
        }
        /// <summary>
        /// 判断给定的字符串是一个数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsInteger(object value)
        {
            if (value == null)
                return false;
            try
            {
                // Convert.ToInt32 parses a string as a whole number, so "3.7" throws and gives
                // false, but a boxed double 3.7 is rounded to 4 and gives true. Any exception,
                // including overflow past Int32.MaxValue, yields false.
                int rv = Convert.ToInt32(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static int HexToDecimal(string hex)
        {
            // Takes hex digits without a "0x" prefix, so "1F" gives 31; bad text throws
            // FormatException, and "FFFFFFFF" gives -1 because HexNumber parsing reads eight
            // digits as two's complement.
            return int.Parse(hex, NumberStyles.HexNumber);
        }

        public static string DecimalToHex(int dec)
        {
            // Uppercase hex without padding: 255 gives "FF", and -1 gives "FFFFFFFF" as its 32-bit
            // two's complement.
            return dec.ToString("X");
        }
        /// <summary>
        /// 判断给定的字符串是一个日期
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsDate(object value)
        {
            if (value == null)
                return false;
            try
            {
                // Parses with the current thread culture, so "05/07/2005" can be May or July
                // depending on the server. Only FormatException is turned into false.
                DateTime rv = DateTime.Parse(value.ToString());
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// 判断一个给定的字符串是否是Bool型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsBoolean(object value)
        {
            if (value == null)
                return false;
            try
            {
                // bool.Parse ignores case and surrounding white space: " TRUE " passes, while "1"
                // and "yes" fail.
                bool rv = bool.Parse(value.ToString());
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// 按照数据库datetime类型去格式化日期{YYYY-MM-DD}
        /// </summary>
        /// <returns>2005-12-05</returns>
        public static string SqlDateFormat(DateTime d)
        {
            // Month and day are not zero-padded, so July 1, 2005 gives "2005-7-1". SaveCacheTable
            // builds its date literals the same way.
            return d.Year.ToString() + "-" + d.Month.ToString() + "-" + d.Day.ToString();
        }
        /// <summary>
        /// /*格式化日期时间*/
        /// </summary>
        /// <returns>2005/07/01</returns>
        public static string FormatDate(DateTime d)
        {
            // Adding 100 and keeping the last two digits pads to two places: month 7 becomes "107"
            // and then "07", so July 1, 2005 gives "2005/07/01". The slashes are literal whatever
            // the culture.
            return string.Format(Thread.CurrentThread.CurrentCulture, "{0}/{1}/{2}", d.Year, Right((100 + d.Month).ToString(), 2), Right((100 + d.Day).ToString(), 2));
        }
        /// <summary>
        /// 格式化日期及时间(通常为计算机识别)
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string DateTimeFormat(DateTime d)
        {
            // The date part follows the current culture's short date pattern, while hour and
            // minute are unpadded 24-hour numbers, so 09:05 comes out as "9:5".
            return d.ToShortDateString() + " " + d.Hour.ToString() + ":" + d.Minute.ToString();
        }
        /// <summary>
        /// 判断给定的网址是否有效本方法适用于Web,不适用于WinForm程序
        /// </summary>
        /// <param name="psUrl">网址</param>
        /// <param name="psErrMessage">错误信息</param>
        /// <returns></returns>
        public static bool IsConnected(string psUrl, ref string psErrMessage)
        {
            bool blResult = false;
            try
            {
                // WebRequest.Create throws for a malformed or unsupported URL; that lands in the
                // general catch below, which copies its message out.
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(psUrl);
                // GetResponse throws WebException for protocol errors such as 404 or 500 and for
                // network failures, so the status check only sees responses that did not throw.
                // psErrMessage is left untouched unless an exception occurs.
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                // Any other non-throwing code, such as 204, returns false without setting a
                // message.
                if (myHttpWebResponse.StatusCode == HttpStatusCode.OK)  //状态值为200时，//正常访问。
                {
                    blResult = true;
                }
                else  //状态值为非200,非正常访问！
                {
                    blResult = false;
                }
                myHttpWebResponse.Close(); //关闭连接
                return blResult;
            }
            catch (WebException ex)  //异常处理
            {
                psErrMessage = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                psErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="psDir"></param>
        public static void CreateFolder(string psDir)
        {
            // CreateDirectory also builds any missing parent folders; a path that already exists
            // as a file makes it throw IOException.
            if (!System.IO.Directory.Exists(psDir))
            {
                System.IO.Directory.CreateDirectory(psDir);
            }
        }

        /// <summary>
        /// 判断硬盘文件是否存在
        /// </summary>
        /// <param name="psFile"></param>
        /// <returns></returns>
        public static bool DiskFileExists(string psFile)
        {
            // File.Exists returns false rather than throwing for null, empty or invalid paths and
            // for paths the process cannot read. It also returns false for a directory.
            if (File.Exists(psFile))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// url 是否是一个确切的文件
        /// </summary>
        /// <param name="psURLfile">http Url</param>
        /// <returns></returns>
        public static bool URLFileExists(string psURLfile)
        {
            try
            {
                // MapPath turns a virtual path into a physical one. A missing HttpContext or a
                // path MapPath rejects throws, and that is reported as false.
                string oPsFile = System.Web.HttpContext.Current.Server.MapPath(psURLfile);
                if (File.Exists(oPsFile))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 从一个Xml文件中读取数据
        /// </summary>
        /// <param name="psPath"></param>
        /// <returns></returns>
        public static DataSet LoadData(string psPath)
        {
            DataSet ds = new DataSet();
            // ReadXml uses an inline schema when the file has one; otherwise it infers tables and
            // columns, and the inferred columns are typed as strings.
            ds.ReadXml(psPath);
            return ds;
        }
        /// <summary>
        /// 查找指定ID的控件
        /// </summary>
        /// <param name="parentControl"></param>
        /// <param name="controlID"></param>
        /// <returns></returns>
        public static Control GetControl(Control parentControl, string controlID)
        {
            // FindControl searches only within the parent's naming container, so the loop below
            // descends into every child and repeats the search there, depth first in Controls
            // order. The first hit wins, and null means no control in the whole subtree has that
            // ID.
            Control tempCtrl = parentControl.FindControl(controlID);
            if (tempCtrl != null)
            {
                return tempCtrl;
            }
            else
            {
                for (int i = 0; i < parentControl.Controls.Count; i++)
                {
                    Control childCtrl = parentControl.Controls[i];
                    tempCtrl = GetControl(childCtrl, controlID);
                    if (tempCtrl != null)
                    {
                        break;
                    }
                }
                return tempCtrl;
            }
        }

        public static string[] SplitString(string sourceSt)
        {
            return SplitString(sourceSt, ";");
        }

        public static string[] SplitString(string sourceSt,string splitstr)
        {
            // splitstr serves both as a regular expression pattern and as a literal suffix; for
            // the default ";" the two readings agree.
            Regex objRegex = new Regex(splitstr);
            // A null source yields null rather than an empty array.
            if (sourceSt == null) return null;
            if (sourceSt.Trim().EndsWith(splitstr))
            {
                // Drops one trailing separator after trailing white space is trimmed: "a;b; "
                // becomes "a;b", so the split below gives no empty last element. Only one
                // character is removed, which matches the single-character ";" default.
                sourceSt = sourceSt.Substring(0, sourceSt.TrimEnd().Length - 1);
            }
            string[] arrSt;
            // Input without any separator comes back as a one-element array, so "a" gives ["a"].
            // "a;;b" gives three elements with an empty middle one.
            if (objRegex.IsMatch(sourceSt))
                arrSt = objRegex.Split(sourceSt);
            else
            {
                arrSt = new string[1];
                arrSt[0] = sourceSt;
            }
            return arrSt;
        }
        /// <summary>
        /// 把一个datatbale插入到进行查询操作缓存用的CacheTable中，插入组织按照DataSet的表方式
        /// CacheTable是自定义的用做查询的临时数据表{cdiden,cDC1,cDC2,cDC3,cDC4}
        /// 用于传一组指定范围内的标识值，靠in进行查询,以后建议使用此方式替代varchar参数传递方式
        /// 数据库表结构可以根据需要进行更改，只需要该方法所在类静态构造函数和代码插入数据条数就可以
        /// 同步期间参数传递一般不超过1000，对应SQL中的两个常量值500
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static int SaveCacheTable(DataTable dataTable)
        {
            // Passing null for dsConfig makes GetConnectString fall back to
            // DBClient.strConnection.
            return SaveCacheTable(dataTable, null);
        }
        /// <summary>
        /// 获得临时表链接字符串
        /// </summary>
        /// <param name="dsConfig"></param>
        /// <returns></returns>
        protected static string GetConnectString(string dsConfig)
        {
            // Resolves the connection in three steps: dsConfig as an appSettings key, then
            // dsConfig itself when it contains "server" in any case, then DBClient.strConnection.
            // For example, "Server=db1;Database=x" with no such key is used as is, while null, or
            // "Main" with no key, gives the default. A key whose value is empty also falls
            // through.
            string strConnect = string.Empty;
            if (!String.IsNullOrEmpty(dsConfig))
            {
                if (System.Configuration.ConfigurationManager.AppSettings[dsConfig] != null)
                    strConnect = System.Configuration.ConfigurationManager.AppSettings[dsConfig];
            }
            if (strConnect.Length==0)
            {
                if ((dsConfig != null) && (dsConfig.ToLower().Contains("server")))
                {
                    strConnect = dsConfig;
                }
                else
                {
                    strConnect = DBClient.strConnection;
                }
            }
            return strConnect;
        }
        /// <summary>
        /// 把一个datatbale插入到进行查询操作缓存用的CacheTable中，插入组织按照DataSet的表方式
        /// van CacheTable是自定义的用做查询的临时数据表{cdiden,cDC1,cDC2,cDC3,cDC4}
        /// 用于传一组指定范围内的标识值，靠in进行查询,以后建议使用此方式替代varchar参数传递方式
        /// 数据库表结构可以根据需要进行更改，只需要该方法所在类静态构造函数和代码插入数据条数就可以
        /// 同步期间参数传递一般不超过1000，对应SQL中的常量值500
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static int SaveCacheTable(DataTable dataTable,string dsConfig)
        {
            string strConnect;
            strConnect = GetConnectString(dsConfig);
            string icacheId;
            // The cache id is fetched from ASP_getcacheId before any rows are written, so a new id
            // is taken and returned even when the table is empty.
            icacheId = DBClient.GetScalar("ASP_getcacheId", null, strConnect).ToString();
            StringBuilder sb = new StringBuilder();
            if (dataTable.Rows.Count > 0)
            {
                int iCount = dataTable.Columns.Count;
                // Builds the shared head "insert sycchd (cdiden, cdfil0, ..., cdfilN-1) values
                // (<id>", mapping each DataTable column by position to cdfil plus its index. The
                // DataTable's column names play no part, so only column order matters.
                string prefixInsertSql = "insert sycchd (cdiden";
                for (int m = 0; m < iCount; m++)
                {
                    prefixInsertSql = prefixInsertSql + ", cdfil" + m.ToString().Trim();
                }
                prefixInsertSql = prefixInsertSql + ") values ("+icacheId;
                foreach (DataRow r in dataTable.Rows)
                {
                    // Each row appends a complete insert statement with no separator, and all of
                    // them go to the database together in the single NonQuery call below.
                    sb.Append(prefixInsertSql);
                    foreach (DataColumn c in dataTable.Columns)
                    {
                        // DateTime cells become date-only literals such as N'2005-7-1', dropping
                        // the time of day. A DBNull in a DateTime column makes Convert.ToDateTime
                        // throw.
                        if (c.DataType == typeof(DateTime))
                        {
                            DateTime d = Convert.ToDateTime(r[c]);
                            string sd = d.Year.ToString() + "-" + d.Month.ToString() + "-" + d.Day.ToString();
                            sb.Append(",N'" + sd + "'");
                        }
                        else
                        {
                            // Other values are written as Unicode string literals with single
                            // quotes doubled, so O'Brien becomes N'O''Brien'. DBNull becomes N''
                            // because its ToString is empty.
                            sb.Append(",N'" + r[c].ToString().Replace("'", "''") + "'");
                        }
                    }
                    sb.Append(")");
                }
                DBClient.NonQuery(sb.ToString(), strConnect);
            }
            // Returns the cache id as an int; a non-integer id from the procedure makes this throw
            // after the inserts have already run.
            return Convert.ToInt32(icacheId);
        }
        /// <summary>
        /// 创建临时表字段
        /// </summary>
        /// <param name="columnCount"></param>
        /// <returns></returns>
        public static DataTable MakeCacheTable(int columnCount)
        {
            // Creates columns dc0 to dcN-1, all typed string, to be filled and passed to
            // SaveCacheTable, which maps them by position to cdfil0 onward. Zero gives a table
            // with no columns, and a negative count throws when the array is allocated.
            DataTable tb=new DataTable();
            DataColumn[] dc = new DataColumn[columnCount];
            for (int m = 0; m < columnCount; m++)
            {
                dc[m] = new DataColumn("dc" + m.ToString().Trim());
                dc[m].DataType = System.Type.GetType("System.String");
                tb.Columns.Add(dc[m]);
            }
            return tb;
        }
        /// <summary>
        /// 根据当前地区返回日期格式，如　中文（中国）将返回　2004/8/8 中文（台湾）将返回 2004/08/08
        /// </summary>
        public static DateTime GetDate(string dateString)
        {
            // Always parses with the zh-CN culture rather than the thread's, so results do not
            // change with the server's culture. Passing false for useUserOverride ignores any user
            // changes to that culture.
            CultureInfo objCI = new CultureInfo("zh-CN",false);
            return Convert.ToDateTime(dateString, objCI);
        }
        /// <summary>
        /// 根据当前地区去格式化日期
        /// </summary>
        public static DateTime GetLocalDate(string dateString)
        {
            // Uses the thread culture, so the same text can give different dates on different
            // servers.
            return Convert.ToDateTime(dateString, Thread.CurrentThread.CurrentCulture);
        }
        /// <summary>
        /// 初始化日期
        /// </summary>
        public static DateTime InitDate()
        {
            // The fixed text is read through GetLocalDate, so it is parsed with the thread
            // culture.
            return GetLocalDate("1980-1-1");
        }
        /// <summary>
        /// 取左边的字符串
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Left(string s, int length)
        {
            if (s == null)
                return string.Empty;
            // Takes at most length characters: Left("abc", 5) gives "abc" and Left("abc", 2) gives
            // "ab". A negative length makes the array allocation throw.
            int len = (s.Length < length) ? s.Length : length;
            char[] outChar = new char[len];
            for (int i = 0; i < len; i++)
            {
                outChar[i] = s[i];
            }
            string outStr = new string(outChar);
            return outStr;
        }
        /// <summary>
        /// 取右边的字符串
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Right(string s, int length)
        {
            if (s == null)
                return string.Empty;
            // Uses the same clamping as Left. Copying starts at s.Length - len, so Right("107", 2)
            // gives "07", which is how FormatDate pads months and days.
            int len = (s.Length < length) ? s.Length : length;
            char[] outChar = new char[len];
            int j = 0;
            for (int i = s.Length - len; i < s.Length; i++)
            {
                outChar[j] = s[i];
                j++;
            }
            string outStr = new string(outChar);
            return outStr;
        }
        /// <summary>
        /// Builds the rowset in one writer: first the root and namespace declarations, then the
        /// schema from the first table's columns, then the data rows pulled from the XSLT output.
        /// The order matters, because WriteSchema switches the columns to attribute mapping before
        /// TransformData serialises the DataSet. HackADOXML closes the root element that
        /// WriteADONamespaces opened.
        /// </summary>
        public static string ConvertDStoRS(DataSet ds, string dbname, string xslfile)
        {
            try
            {
                StringWriter strWriter = new StringWriter();
                MemoryStream msADOXML = new MemoryStream();

                XmlTextWriter writer = new XmlTextWriter(strWriter);
                WriteADONamespaces(ref writer);
                WriteSchemaElement(ds, dbname, ref writer);

                msADOXML = TransformData(ds, xslfile);

                HackADOXML(ref writer, msADOXML);
                writer.Flush();
                writer.Close();
                // The StringWriter holds the whole document once the writer has been flushed and
                // closed.
                return strWriter.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Opens the unprefixed root element xml and declares the s, dt, rs and z prefixes that the
        /// schema and row elements use. The element stays open until HackADOXML ends it.
        /// </summary>
        private static void WriteADONamespaces(ref XmlTextWriter writer)
        {
            //<xml xmlns:s='uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882'
            //	   xmlns:dt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882'
            //	   xmlns:rs='urn:schemas-microsoft-com:rowset'
            //	   xmlns:z='#RowsetSchema'>
            writer.WriteStartElement("", "xml", "");
            writer.WriteAttributeString("xmlns", "s", null, "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("xmlns", "dt", null, "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
            writer.WriteAttributeString("xmlns", "rs", null, "urn:schemas-microsoft-com:rowset");
            writer.WriteAttributeString("xmlns", "z", null, "#RowsetSchema");

            writer.Flush();
        }

        /// <summary>
        /// Writes s:Schema with id RowsetSchema and, inside it, s:ElementType describing row
        /// elements, then fills it through WriteSchema. Both elements are closed with full end
        /// tags, so neither collapses into an empty element.
        /// </summary>
        private static void WriteSchemaElement(DataSet ds, string dbname, ref XmlTextWriter writer)
        {
            //<s:Schema id='RowsetSchema'> 
            writer.WriteStartElement("s", "Schema", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("id", "RowsetSchema");
            //<s:ElementType name='row' content='eltOnly' rs:updatable='true'> 
            writer.WriteStartElement("s", "ElementType", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("name", "", "row");
            writer.WriteAttributeString("content", "", "eltOnly");
            writer.WriteAttributeString("rs", "updatable", "urn:schemas-microsoft-com:rowset", "true");

            WriteSchema(ds, dbname, ref writer);

            //</s:ElementType>
            writer.WriteFullEndElement();
            //</s:Schema>
            writer.WriteFullEndElement();

            writer.Flush();
        }

        /// <summary>
        /// Only the first table's columns are described; a DataSet with no tables throws at
        /// ds.Tables[0].
        /// </summary>
        private static void WriteSchema(DataSet ds, string dbname, ref XmlTextWriter writer)
        {
            int n = 1;
            foreach (DataColumn dc in ds.Tables[0].Columns)
            {
                // This changes the caller's DataSet: every column is mapped as an attribute, so
                // the later WriteXml in TransformData emits each row as one element with its
                // values as attributes. The columns keep this mapping after the call.
                dc.ColumnMapping = MappingType.Attribute;

                //<s:AttributeType name='au_id' rs:number='php_0' rs:writeunknown='true'>
                writer.WriteStartElement("s", "AttributeType", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
                writer.WriteAttributeString("name", "", dc.ToString());
                // rs:number is the 1-based column ordinal taken from n.
                writer.WriteAttributeString("rs", "number", "urn:schemas-microsoft-com:rowset", n.ToString());
                writer.WriteAttributeString("rs", "baseCatalog", "urn:schemas-microsoft-com:rowset", dbname);
                writer.WriteAttributeString("rs", "baseTable", "urn:schemas-microsoft-com:rowset", dc.Table.TableName);
                // keycolumn and autoincrement are written as .NET bool text, "True" or "False".
                writer.WriteAttributeString("rs", "keycolumn", "urn:schemas-microsoft-com:rowset", dc.Unique.ToString());
                writer.WriteAttributeString("rs", "autoincrement", "urn:schemas-microsoft-com:rowset", dc.AutoIncrement.ToString());

                //<s:datatype dt:type='string' rs:dbtype='str' dt:maxLength='11' />
                writer.WriteStartElement("s", "datatype", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
                // Only Int32 and DateTime get specific types; every other type, including decimals
                // and booleans, is declared as string by GetDatatype.
                writer.WriteAttributeString("dt", "type", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", GetDatatype(dc.DataType.ToString()));
                // MaxLength is -1 for columns without a set limit, and that value is written as
                // is.
                writer.WriteAttributeString("dt", "maxlength", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", dc.MaxLength.ToString());
                writer.WriteEndElement();

                //</s:AttributeType>
                writer.WriteEndElement();

                writer.Flush();
                n = n + 1;
            }
        }

        private static string GetDatatype(string dtype)
        {
            string dt = string.Empty;
            // Matches the full type name from Type.ToString, so "System.Int32" gives "int", while
            // Int64, Decimal and Boolean fall through to "string".
            switch (dtype)
            {
                case "System.Int32":
                    dt = "int";
                    break;
                case "System.DateTime":
                    dt = "dateTime";
                    break;
                default:
                    dt = "string";
                    break;
            }
            return dt;
        }
        private static MemoryStream TransformData(DataSet ds, string xslfile)
        {
            MemoryStream msXML = new MemoryStream();
            MemoryStream msADOXML = new MemoryStream();

            //write ds data as xml into memory stream
            ds.WriteXml(msXML, XmlWriteMode.IgnoreSchema);
            // Rewinds the stream so the XmlTextReader below reads the data from the start;
            // otherwise the reader would find nothing left to read.
            msXML.Position = 0;

            //transform xml data into ADOXML format in memory
            XslTransform xslt = new XslTransform();
            // The stylesheet is loaded from xslfile on every call.
            xslt.Load(xslfile);
            XmlTextReader reader = new XmlTextReader(msXML);
            XPathDocument doc = new XPathDocument(reader);
            XPathNavigator nav = doc.CreateNavigator();

            //passing change table param
            XsltArgumentList arg = new XsltArgumentList();
            // The stylesheet receives the first table's name as the parameter tablename.
            arg.AddParam("tablename", "", ds.Tables[0].TableName);

            // The transform output stays in msADOXML with its position at the end; HackADOXML
            // rewinds it before reading.
            xslt.Transform(nav, arg, msADOXML);

            //release
            msXML = null;
            xslt = null;
            doc = null;
            nav = null;
            return msADOXML;
        }

        /// <summary>
        /// Hack out XDR shcema, let client-side VBScript/JSctipt to process it's job voodoo hehe
        /// </summary>
        /// <param name="wrt">XmlTextWriter to write published ADO Xml.</param>
        /// <param name="ADOXmlStream">stream of ADO based tansformed xml data</param>
        private static void HackADOXML(ref XmlTextWriter wrt, MemoryStream ADOXmlStream)
        {
            //Seek the input stream back to the very beginning
            ADOXmlStream.Position = 0;

            // Only the s:Schema, z:row and rs:data parts of the transformed XML are copied, and
            // all other nodes are skipped. Names are matched as literal prefixed strings, so the
            // stylesheet must emit exactly the prefixes s, z and rs.
            XmlTextReader reader = new XmlTextReader(ADOXmlStream);

            // MoveToContent skips the XML declaration and any leading white space or comments and
            // stops at the first element.
            reader.MoveToContent();

            while (!(reader.ReadState == ReadState.EndOfFile))
            {
                if (reader.Name == "s:Schema")  //let's write if it's the XDR schema
                {
                    // WriteNode copies the whole s:Schema subtree and leaves the reader after it.
                    wrt.WriteNode(reader, false);
                    wrt.Flush();
                }
                else if (reader.Name == "z:row" && reader.NodeType == XmlNodeType.Element)  //rows data out
                {
                    wrt.WriteStartElement("z", "row", "#RowsetSchema");
                    // Moving to the first attribute lets WriteAttributes copy that attribute and
                    // every later one onto the new z:row element.
                    reader.MoveToFirstAttribute();
                    wrt.WriteAttributes(reader, false);
                    wrt.Flush();
                }
                else if (reader.Name == "z:row" && reader.NodeType == XmlNodeType.EndElement) //end of row
                {
                    // Closes the z:row opened above; each row is closed only when the reader
                    // reports its end tag.
                    wrt.WriteEndElement();
                    wrt.Flush();
                }
                else if (reader.Name == "rs:data" && reader.NodeType == XmlNodeType.Element)
                {
                    // rs:data is re-created in its own namespace and wraps the copied rows until
                    // its end tag is read.
                    wrt.WriteStartElement("rs", "data", "urn:schemas-microsoft-com:rowset");
                    wrt.Flush();
                }
                else if (reader.Name == "rs:data" && reader.NodeType == XmlNodeType.EndElement)
                {
                    wrt.WriteEndElement();
                    wrt.Flush();
                }
                reader.Read();
            }
            // Ends the root xml element left open by WriteADONamespaces.
            wrt.WriteEndElement();
            wrt.Flush();
        }
       /// <summary>
       /// 发送邮件，不带附件
       /// </summary>
       /// <param name="from"></param>
       /// <param name="to"></param>
       /// <param name="cc"></param>
       /// <param name="bcc"></param>
       /// <param name="subject"></param>
       /// <param name="body"></param>
        public static void SendMail(string from, string to, string cc, string subject, string body)
        {
            // Takes the SMTP user, password and domain from the appSettings keys SmtpUser,
            // SmtpPassword and SmtpDomain and passes no bcc or attachments. The ten-argument
            // overload then adds SmtpServer.
            SendMail(from,to,cc,null,subject,body,null,ConfigurationManager.AppSettings["SmtpUser"],ConfigurationManager.AppSettings["SmtpPassword"],ConfigurationManager.AppSettings["SmtpDomain"]);
        }
        /// <summary>
        /// 发送邮件，SMTP mail server需要身份验证
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="cc"></param>
        /// <param name="bcc"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="attatchFilesPath"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public static void SendMail(string from, string to, string cc, string subject, string body, string user, string password, string domain)
        {
             // Reads SmtpServer from appSettings; when that key is missing, ToString throws
             // NullReferenceException before any mail is built. The same holds for the other
             // overloads that read SmtpServer.
             SendMail(from, to, cc, string.Empty, subject, body, null, System.Configuration.ConfigurationManager.AppSettings["SmtpServer"].ToString(), user, password, domain);
        }
        /// <summary> 
        /// 发送邮件
        /// </summary> 
        /// <param name="from">发件人地址</param> 
        /// <param name="to">收件人地址</param> 
        /// <param name="cc">抄送地址</param> 
        /// <param name="bcc">密送地址</param> 
        /// <param name="subject">主题</param> 
        /// <param name="body">内容</param> 
        public static void SendMail(string from, string to, string cc, string bcc, string subject, string body)
        {
            // Sends without attachments; the next overload supplies the server and empty
            // credentials, so no authentication is used.
            SendMail(from, to, cc, bcc, subject, body, null);
        }
        /// <summary> 
        /// 发送邮件
        /// </summary> 
        /// <param name="from">发件人地址</param> 
        /// <param name="to">收件人地址</param> 
        /// <param name="cc">抄送地址</param> 
        /// <param name="bcc">密送地址</param> 
        /// <param name="subject">主题</param> 
        /// <param name="body">内容</param> 
        /// <param name="attatchFilesPath">附件列表,</param> 
        public static void SendMail(string from, string to, string cc, string bcc, string subject, string body, string[] attatchFilesPath)
        {
            // An empty user means the final overload attaches no credentials.
            SendMail(from, to, cc, bcc, subject, body, attatchFilesPath, System.Configuration.ConfigurationManager.AppSettings["SmtpServer"].ToString(), string.Empty, string.Empty, string.Empty);
        }
        /// <summary> 
        /// 发送邮件
        /// </summary> 
        /// <param name="from">发件人地址</param> 
        /// <param name="to">收件人地址</param> 
        /// <param name="cc">抄送地址</param> 
        /// <param name="bcc">密送地址</param> 
        /// <param name="subject">主题</param> 
        /// <param name="body">内容</param> 
        /// <param name="attatchFilesPath">附件列表</param> 
        /// <param name="user">登录名</param> 
        /// <param name="password">密码</param> 
        public static void SendMail(string from, string to, string cc, string bcc, string subject, string body, string[] attatchFilesPath, string user, string password, string domain)
        {
            SendMail(from, to, cc, bcc, subject, body, attatchFilesPath, System.Configuration.ConfigurationManager.AppSettings["SmtpServer"].ToString(),user, password,domain);
        }
        /// <summary>
        /// 使用 .Net v2.0的技术
        /// </summary>
        /// <param name="from">发件人邮件</param>
        /// <param name="to">收件人邮件</param>
        /// <param name="cc">抄送人邮件</param>
        /// <param name="bcc">密送人邮件</param>
        /// <param name="subject">主题</param>
        /// <param name="body">内容</param>
        /// <param name="attatchFilesPath">附件</param>
        /// <param name="mailServer">邮件</param>
        /// <param name="user">登录名</param>
        /// <param name="password">登录密码</param>
        /// <param name="domain">域</param>
        public static void SendMail(string from, string to, string cc, string bcc, string subject, string body, string[] attatchFilesPath, string mailServer, string user, string password, string domain)
        {
            // Builds the client and the message, splits the to, cc and bcc lists on ';', attaches
            // files by path, sends once and always disposes the message. Recipients are trimmed
            // and blank entries skipped, so "a; ;b;" yields two To entries, a and b.
            System.Net.Mail.SmtpClient stpMail = new System.Net.Mail.SmtpClient();
            stpMail.Host = mailServer;
            // Credentials are set only when a user name is given; otherwise SmtpClient sends
            // without authentication.
            if (!string.IsNullOrEmpty(user))
            {
                System.Net.NetworkCredential param = new System.Net.NetworkCredential();
                param.UserName = user;
                param.Password = password;
                param.Domain = domain;
                stpMail.Credentials = param;
            }
            System.Net.Mail.MailMessage objMail = new System.Net.Mail.MailMessage();
            // The sender is trimmed; a malformed address makes MailAddress throw FormatException
            // before anything is sent.
            System.Net.Mail.MailAddress mailFrom = new System.Net.Mail.MailAddress(from.Trim());
            objMail.From = mailFrom;
            string[] strTO = SplitString(to,";");
            foreach (string s in strTO)
            {
                if (s.Trim().Length > 0)
                {
                    objMail.To.Add(s.Trim());
                }
            }

            // cc and bcc are optional and skipped when null or empty, while to is always split.
            if (!string.IsNullOrEmpty(cc))
            {
                string[] strCC = SplitString(cc, ";");
                foreach (string s in strCC)
                {
                    if (s.Trim().Length > 0) objMail.CC.Add(s.Trim());
                }
            }
            if (!string.IsNullOrEmpty(bcc))
            {
                string[] strbCC = SplitString(bcc, ";");
                foreach (string s in strbCC)
                {
                    if (s.Trim().Length > 0)
                    {
                        objMail.Bcc.Add(s.Trim());
                    }
                }
            }
            // The body is always sent as UTF-8 and marked as HTML, so a plain-text body is
            // rendered as HTML.
            objMail.BodyEncoding = System.Text.Encoding.UTF8;
            objMail.IsBodyHtml = true;
            if (attatchFilesPath != null)
            {
                foreach (string s in attatchFilesPath)
                {
                    if (s.Trim().Length > 0)
                    {
                        // Each non-blank path is opened as a file attachment; a missing file
                        // throws here, before anything is sent.
                        System.Net.Mail.Attachment objSmtpAttach = new System.Net.Mail.Attachment(s);
                        objMail.Attachments.Add(objSmtpAttach);
                    }
                }
            }

            objMail.Subject = subject;
            objMail.Body = body;
            try
            {
                stpMail.Send(objMail);
            }
            catch (Exception ex)
            {
                // The send failure is rethrown as a plain Exception whose message is "Send Mail
                // Error" followed directly by the original message, with no separator.
                throw new Exception("Send Mail Error" + ex.Message);
            }
            finally
            {
                stpMail = null;
                // Disposing the message closes its attached files.
                objMail.Dispose();
                objMail = null;
            }
        }
        /// <summary>
        /// 写入错误信息
        /// </summary>
        /// <param name="message"></param>
        public static void WritetoEventLog(string message)
        {
            // Uses the Error entry type by default.
            WritetoEventLog(message, System.Diagnostics.EventLogEntryType.Error);
        }
        /// <summary>
        /// 写入错误信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public static void WritetoEventLog(string message, System.Diagnostics.EventLogEntryType type)
        {
           // Writes under the event source ".Net Runtime" into whichever log that source belongs
           // to. WriteEntry throws if the process cannot use or create that source.
           System.Diagnostics.EventLog.WriteEntry(".Net Runtime", message, type);
        }
        /// <summary>
        /// 是否是全球办公室共享应用
        /// </summary>
        /// <returns></returns>
        public static bool IsGlobalWeb()
        {
            bool rv = false;
            // A missing or non-boolean value gives false: "true" or "TRUE" gives true, and "1" or
            // "yes" gives false. ToUpper does not change the result because Boolean.Parse ignores
            // case.
            if(ConfigurationManager.AppSettings["GlobalWeb"]!=null)
            {
                if (SystemFunction.IsBoolean(ConfigurationManager.AppSettings["GlobalWeb"]))
                {
                    rv = Boolean.Parse(ConfigurationManager.AppSettings["GlobalWeb"].ToUpper());
                }
            }
            return rv;
        }
        /// <summary>
        /// 是否是全球办公室共享应用
        /// </summary>
        /// <returns></returns>
        public static bool isGlobalLinePlan()
        {
            bool rv = false;
            // Follows the same rules as IsGlobalWeb, but reads the isGlobalLinePlan key.
            if (ConfigurationManager.AppSettings["isGlobalLinePlan"] != null)
            {
                if (SystemFunction.IsBoolean(ConfigurationManager.AppSettings["isGlobalLinePlan"]))
                {
                    rv = Boolean.Parse(ConfigurationManager.AppSettings["isGlobalLinePlan"].ToUpper());
                }
            }
            return rv;
        }
        public static string PercentFomat
        {
            get
            {
                if (ConfigurationManager.AppSettings["PercentFomat"] != null)
                {
                    return ConfigurationManager.AppSettings["PercentFomat"];
                }
                else
                {
                    // With "{0:#%}", string.Format multiplies by 100 and rounds to a whole number,
                    // so 0.256 gives "26%" and 0 gives just "%", because # drops a zero digit.
                    return @"{0:#%}";
                }
            }
        }

        /// <summary>
        /// 获得请求URl的头部,http://host:port/applicationn/
        /// </summary>
        /// <returns></returns>
        public static string RequestHeader()
        {
            return "http://" + System.Web.HttpContext.Current.Request.Url.Authority + System.Web.HttpContext.Current.Request.ApplicationPath +"/";
        }
        /// <summary>
        /// 获得图像Handle的url头部
        /// </summary>
        public static string ImageUrlHeader
        {
            get
            {
                // Callers append the image id to the returned text.
                return RequestHeader() + @"Control/TalmetraImage.aspx?id=";
            }
        }
        public static void OutputInfopathXML(string filePath, string version, string url, Hashtable namespaces, Hashtable parameters, Stream output)
        {
            // Passes a fixed default productVersion for the processing instruction.
            OutputInfopathXML(filePath, version, "11.0.6565",url, namespaces, parameters, output);
        }

        public static void OutputInfopathXML(string filePath, string version, string productVersion, string url, Hashtable namespaces, Hashtable parameters, Stream output)
        {
            // Loads the template, rewrites its mso-infoPathSolution processing instruction, fills
            // nodes chosen by XPath keys with their values and saves the result to output.
            // filePath itself is not changed.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filePath);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);

            // Only top-level nodes are scanned, and only the first node named mso-infoPathSolution
            // is rewritten. Its whole value is replaced, so any other pseudo-attributes it held
            // are dropped.
            for (XmlNode n = doc.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.Name == "mso-infoPathSolution")
                {
                    n.Value = "solutionVersion=\"" + version + "\"  productVersion=\"" + productVersion + "\" PIVersion=\"1.0.0.0\" href=\"" + url + "\"";
                    break;
                }
            }

            if (namespaces != null && namespaces.Count > 0)
            {
                // Keys become prefixes and values become namespace URIs. Hashtable returns Keys
                // and Values in matching order, which keeps each pair aligned, and values that are
                // not strings make CopyTo into string[] throw.
                string[] nskeys = new string[namespaces.Keys.Count];
                namespaces.Keys.CopyTo(nskeys, 0);

                string[] nsvalues = new string[namespaces.Values.Count];
                namespaces.Values.CopyTo(nsvalues, 0);

                for (int i = 0; i < nskeys.Length; i++)
                {
                    nsmgr.AddNamespace(nskeys[i], nsvalues[i]);
                }
            }

            if (parameters != null && parameters.Count > 0)
            {
                // Each key is an XPath expression evaluated with the prefixes above, and its value
                // replaces the inner text of the first matching node. Expressions that match
                // nothing are ignored, and a prefix not registered above makes SelectSingleNode
                // throw.
                string[] paramskeys = new string[parameters.Keys.Count];
                parameters.Keys.CopyTo(paramskeys, 0);

                string[] paramsvalues = new string[parameters.Values.Count];
                parameters.Values.CopyTo(paramsvalues, 0);

                for (int i = 0; i < paramskeys.Length; i++)
                {
                    XmlNode node = doc.SelectSingleNode(paramskeys[i], nsmgr);
                    if (node != null)
                    {
                        node.InnerText = paramsvalues[i];
                    }
                }
            }

            doc.Save(output);
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EnCryptString(string value)
        {
            // The key parts are fixed numeric strings parsed to int and handed to TigerRSA. The
            // input is trimmed first, so a null value throws NullReferenceException.
            string e = "24707";
            string n = "18197";
            TigerRSA tr = new TigerRSA();
            tr.PublicKey = Convert.ToInt32(e);
            tr.Modulus = Convert.ToInt32(n);
            string strCode = tr.Encode(value.Trim());
            return strCode;
        }
        /// <summary>
        /// 解密方法
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string DeCryptString(string code)
        {
            // Uses the same modulus as EnCryptString together with the private exponent; unlike
            // encryption, the code is not trimmed first.
            string n = "18197";
            string d = "17543";
            TigerRSA tr = new TigerRSA();
            tr.PrivateKey = Convert.ToInt32(d);
            tr.Modulus = Convert.ToInt32(n);
            string str = tr.Decode(code);
            return str;
        }
        /// <summary>
        /// Get a IDictionary type's keys.
        /// </summary>
        /// <param name="coll">IDictionary type object.</param>
        /// <returns></returns>
        public static string[] GetCollectionKeys(IDictionary coll)
        {
            // Every key must be a string or CopyTo throws, and a null dictionary throws
            // NullReferenceException.
            string[] keyarray = new string[coll.Keys.Count];
            coll.Keys.CopyTo(keyarray, 0);
            return keyarray;
        }
        /// <summary>
        /// Get a IDictionary type's values.
        /// </summary>
        /// <param name="coll">IDictionary type object.</param>
        /// <returns></returns>
        public static object[] GetCollectionValues(IDictionary coll)
        {
            object[] valuearray = new object[coll.Values.Count];
            coll.Values.CopyTo(valuearray, 0);
            return valuearray;
        }
        /// <summary>
        /// 获得日期是XX月的第X周
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static int GetDateInMonthWeek(DateTime d)
        {
            // Numbers the week of the month using Sunday-to-Saturday weeks. A partial first week
            // is week 1 only when the month starts Sunday to Wednesday, otherwise week 0, and near
            // the end the month's last weekday decides between the higher and lower number. For
            // March 2024, which starts on a Friday and ends on a Sunday, March 1 gives 0, March 5
            // gives 1 and March 25 gives 4.
            int intMonth = d.Month;
            int intYear = d.Year;
            DateTime monthStart = new DateTime(intYear, intMonth, 1);
            DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
            int monthStartDoW = (int)monthStart.DayOfWeek;
            int monthEndDow = (int)monthEnd.DayOfWeek;

            // DayOfWeek runs from Sunday 0 to Saturday 6, so day 7 minus the start value is the
            // first Saturday; a month starting on Wednesday gives day 4. Each later boundary is
            // the following Saturday at midnight.
            int firstWeekAddDays = 7 - monthStartDoW;
            DateTime firstWeekTo = new DateTime(intYear, intMonth, firstWeekAddDays);
            DateTime secondWeekTo = firstWeekTo.AddDays(7);
            DateTime thirdWeekTo = secondWeekTo.AddDays(7);
            DateTime fourWeekTo = thirdWeekTo.AddDays(7);
            DateTime fiveWeekTo = fourWeekTo.AddDays(7);

            int weekNumber = 0;
            if (d >= monthStart && d <= firstWeekTo)
            {
                // A start from Sunday to Wednesday leaves at least four days in the first week,
                // which is then counted; a later start shifts every number down by one.
                if (monthStartDoW <= 3)
                {
                    weekNumber = 1;
                }
                else
                {
                    weekNumber = 0;
                }
            }

            if (d > firstWeekTo && d <= secondWeekTo)
            {
                if (monthStartDoW <= 3)
                {
                    weekNumber = 2;
                }
                else
                {
                    weekNumber = 1;
                }
            }

            if (d > secondWeekTo && d <= thirdWeekTo)
            {
                if (monthStartDoW <= 3)
                {
                    weekNumber = 3;
                }
                else
                {
                    weekNumber = 2;
                }
            }

            if (d > thirdWeekTo && d <= fourWeekTo)
            {
                // With more than seven days left in the month, the start-day rule still decides.
                // Within the last seven days, the number depends only on whether the month ends
                // Wednesday to Saturday.
                if ((monthEnd - d).Days > 7)
                {
                    if (monthStartDoW <= 3)
                    {
                        weekNumber = 4;
                    }
                    else
                    {
                        weekNumber = 3;
                    }
                }
                else
                {
                    if (monthEndDow >= 3)
                    {
                        weekNumber = 4;
                    }
                    else
                    {
                        weekNumber = 3;
                    }
                }
            }

            if (d > fourWeekTo && d <= fiveWeekTo)
            {
                if ((monthEnd - d).Days > 7)
                {
                    if (monthStartDoW <= 3)
                    {
                        weekNumber = 5;
                    }
                    else
                    {
                        weekNumber = 4;
                    }
                }
                else
                {
                    if (monthEndDow >= 3)
                    {
                        weekNumber = 5;
                    }
                    else
                    {
                        weekNumber = 4;
                    }
                }
            }

            // After the fifth Saturday the result is 6, unless the date is within the last seven
            // days and the month ends Sunday to Tuesday, which gives 5; March 31, 2024 gives 5.
            if (d > fiveWeekTo)
            {
                if ((monthEnd - d).Days > 7)
                {
                    weekNumber = 6;
                }
                else
                {
                    if (monthEndDow >= 3)
                    {
                        weekNumber = 6;
                    }
                    else
                    {
                        weekNumber = 5;
                    }
                }
            }
            return weekNumber;
        }

        /// <summary>
        /// Lists the Sunday-to-Saturday weeks counted for d's month. The first week is included
        /// only when the month starts Sunday to Wednesday, then come full weeks ending before the
        /// last day, then the week holding the last day, but only when the month ends Wednesday to
        /// Saturday. March 2024 gives four weeks, 3–9, 10–16, 17–23 and 24–30, so March 31 falls in
        /// none.
        /// </summary>
        public static List<MonthWeek> GetMonthWeeks(DateTime d)
        {
            int intMonth = d.Month;
            int intYear = d.Year;
            DateTime monthStart = new DateTime(intYear, intMonth, 1);
            DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
            int monthStartDoW = (int)monthStart.DayOfWeek; //月初的星期几
            int monthEndDow = (int)monthEnd.DayOfWeek; //月末的星期几

            // firstWeekAddDays is the day number of the month's first Saturday, as in
            // GetDateInMonthWeek.
            int firstWeekAddDays = 7 - monthStartDoW;
            List<MonthWeek> weeks = new List<MonthWeek>();
            int presentWeekToDate = firstWeekAddDays;
            DateTime presentWeekFromDate = monthStart;
            DateTime presentWeekToDate1 = new DateTime(intYear, intMonth, presentWeekToDate);
            if (monthStartDoW <= 3) //算第一周
            {
                // The counted first week starts on the Sunday before that Saturday, which lies in
                // the previous month unless the month starts on a Sunday.
                presentWeekFromDate = presentWeekToDate1.AddDays(-6);
                weeks.Add(new MonthWeek(presentWeekFromDate, presentWeekToDate1));
            }
            // At most four further weeks are tried, with i counting from 2 to 5.
            for (int i = 2; i < 6; i++)
            {
                presentWeekFromDate = presentWeekToDate1.AddDays(1);
                presentWeekToDate1 = presentWeekToDate1.AddDays(7);
                // A week ending on or after the last day stops the loop without being added,
                // leaving presentWeekFromDate and presentWeekToDate1 on that straddling week for
                // the check below.
                if (presentWeekToDate1 >= monthEnd)
                {
                    break;
                }
                weeks.Add(new MonthWeek(presentWeekFromDate, presentWeekToDate1));
            }
            if (monthEndDow >= 3)
            {
                // The added last week runs to its Saturday, which can fall after the month's last
                // day.
                weeks.Add(new MonthWeek(presentWeekFromDate, presentWeekToDate1));
            }    
            return weeks;
        }

        /// <summary>
        /// Holds the inclusive first and last dates of one week as produced by GetMonthWeeks.
        /// </summary>
        public struct MonthWeek
        {
            public DateTime FromDate;
            public DateTime ToDate;
            
            public MonthWeek(DateTime fr, DateTime to)
            {
                FromDate = fr;
                ToDate = to;
            }
        }

        /// <summary>
        /// 根据数字返回字母/例如:2>B,如果需要三位出现在前面的就必须类似AAA
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string GetWords2(int num)
        {
            // Treats num as a 1-based column number: 1 gives "A", 26 gives "Z", 27 gives "AA" and
            // 28 gives "AB"; zero or less throws.
            return GetWords(num + 65);
        }

        public static string GetWords3(int num)
        {
            // Shifts by one, so 65 gives "A" and 66 gives "B"; values below 65 throw.
            return GetWords(num + 1);
        }

        public static string GetWords(int num)
        {
            // The raw parameter is offset by 66, so GetWords(66) gives "A"; i is the 0-based
            // column index.
            int col = num - 65;
            int i = col - 1;
            if (i < 0)
            {
                throw new Exception("invalid parameter");
            }

            List<string> word = new List<string>();
            do
            {
                // Every base-26 digit after the first is taken from i minus one, because the
                // letters run from A to Z with no zero digit. For i = 26, the first letter is 'A'
                // from 26 % 26 = 0; i then becomes 1, is reduced to 0 and gives another 'A', so
                // the result is "AA".
                if (word.Count > 0) i--;
                word.Insert(0, ((char)(i % 26 + 65)).ToString());
                // Subtracting the remainder before dividing gives exact integer division by 26.
                i = (i - i % 26) / 26;
            } while (i > 0);

            return String.Join(string.Empty, word.ToArray());
        }

        public static Bitmap ResizeImage(Image img, int _thumbnailWidth, int _thumbnailHeight)
        {
            Image outImg = null;
            // A metafile is first drawn onto a 32-bit ARGB bitmap at its own size, so the later
            // sizing works on pixels. That temporary bitmap is disposed at the end, while the
            // caller's img is never disposed.
            if (img is System.Drawing.Imaging.Metafile)
            {
                System.Drawing.Imaging.Metafile mf = (System.Drawing.Imaging.Metafile)img;
                Bitmap btm = new Bitmap(mf.Width, mf.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics mg = Graphics.FromImage(btm);
                mg.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                mg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                mg.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                mg.DrawImage(mf, 0, 0, mf.Width, mf.Height);
                mg.Dispose();
                btm.MakeTransparent(System.Drawing.Color.Transparent);
                outImg = btm;
            }
            else
            {
                outImg = img;
            }

            int thumbnailWidth = _thumbnailWidth;
            int thumbnailHeight = _thumbnailHeight;
            // A width or height of zero or less keeps the source's value, so passing 0 for both
            // gives a canvas the size of the source.
            if (thumbnailWidth <= 0) thumbnailWidth = outImg.Width;
            if (thumbnailHeight <= 0) thumbnailHeight = img.Height;

            // newSize fits the source inside the canvas, keeping its aspect ratio and never
            // enlarging it. The canvas keeps the requested size, and the image is centred in it
            // with the rest left transparent.
            System.Drawing.Size newSize = GetNewSize(thumbnailWidth, thumbnailHeight, outImg.Width, outImg.Height);

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(thumbnailWidth, thumbnailHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics g = Graphics.FromImage(bmp);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // For a 400x200 source on a 100x100 canvas, newSize is 100x50 and the image is drawn
            // at (0, 25). A 50x30 source is not enlarged and lands at (25, 35). The source
            // rectangle always covers img's full size.
            g.DrawImage(outImg, new System.Drawing.Rectangle((thumbnailWidth - newSize.Width) / 2, (thumbnailHeight - newSize.Height) / 2, newSize.Width, newSize.Height), 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();
            if (outImg != img) outImg.Dispose();
            bmp.MakeTransparent(System.Drawing.Color.Transparent);

            return bmp;
        }

        public static System.Drawing.Size GetNewSize(int maxWidth, int maxHeight, int width, int height)
        {
            //计算缩略图的大小
            double newWidth = 0, newHeight = 0;
            double ow = System.Convert.ToDouble(width);
            double oh = System.Convert.ToDouble(height);
            double mw = System.Convert.ToDouble(maxWidth);
            double mh = System.Convert.ToDouble(maxHeight);
            // Only a source strictly smaller in both dimensions keeps its size; otherwise the
            // ratio comparison decides which side is pinned to its maximum. For 300x300 within
            // 200x100, 1 is not greater than 2, so the height becomes 100 and the width 100.
            if (ow < mw && oh < mh)
            { newWidth = ow; newHeight = oh; }
            else if (ow / oh > mw / mh)//宽度比较大
            { newWidth = maxWidth; newHeight = newWidth * oh / ow; }
            else//高度比较大
            { newHeight = maxHeight; newWidth = newHeight * ow / oh; }
            // Convert.ToInt32 rounds halves to even, so 62.5 becomes 62 and 63.5 becomes 64.
            return new System.Drawing.Size(System.Convert.ToInt32(newWidth), System.Convert.ToInt32(newHeight));
        }

        public static bool IsLocalMachine
        {
            get
            {
                // REMOTE_ADDR is the direct peer's address, so behind a proxy the proxy's address
                // is tested. An empty value falls back to UserHostAddress, and a null result gives
                // false.
                string requestFrom = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                if (requestFrom == null || requestFrom == "")
                {
                    requestFrom = System.Web.HttpContext.Current.Request.UserHostAddress;
                }
                if (requestFrom == null)
                {
                    return false;
                }
                bool isLocal = false;
                // Any address starting "10." or "127." counts as local without the range checks.
                if (requestFrom.StartsWith("10.") || requestFrom.StartsWith("127."))
                    isLocal = true;

                if (!isLocal)
                {
                    // Two fixed inclusive ranges are compared as numbers from ConvertIP2Int. An
                    // address that does not split into four dot-separated parts, such as the IPv6
                    // "::1", converts to 0, lies outside both ranges and is not local; a
                    // non-numeric part throws.
                    Int64 beginIP = SystemFunction.ConvertIP2Int("203.0.113.96");
                    Int64 endIP = SystemFunction.ConvertIP2Int("203.0.113.112");
                    Int64 beginIP1 = SystemFunction.ConvertIP2Int("203.0.113.32");
                    Int64 endIP1 = SystemFunction.ConvertIP2Int("203.0.113.48");
                    Int64 requestIP = SystemFunction.ConvertIP2Int(requestFrom);
                    isLocal = (requestIP >= beginIP && requestIP <= endIP) || (requestIP >= beginIP1 && requestIP <= endIP1);
                }
                return isLocal;
            }
        }

        /// <summary>
        /// 获得用户IP
        /// </summary>
        public static string BrowsingIP
        {
            get
            {
                // X-Forwarded-For is read first and returned raw, so it can hold a comma-separated
                // list of addresses. Without it, REMOTE_ADDR is used, then UserHostAddress.
                string ip = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (ip == null || ip == "")
                {
                    ip = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                }
                if (ip == null || ip == "")
                {
                    ip = System.Web.HttpContext.Current.Request.UserHostAddress;
                }
                return ip;
            }
        }

        /// <summary>
        /// IP转换为整数
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static long ConvertIP2Int(string ip)
        {
            long _ipResult = 0;
            // Parts 1, 2, 3 and 4 give 1*16777216 + 2*65536 + 3*256 + 4 = 16909060. Any other
            // number of parts gives 0, and a non-numeric part makes Convert.ToInt64 throw
            // FormatException.
            string[] ipArray = ip.Split(".".ToCharArray());
            if (ipArray != null && ipArray.Length == 4)
            {
                _ipResult = Convert.ToInt64(ipArray[0]) * 256 * 256 * 256 + Convert.ToInt64(ipArray[1]) * 256 * 256 + Convert.ToInt64(ipArray[2]) * 256 + Convert.ToInt64(ipArray[3]);
            }
            return _ipResult;
        }
        /// <summary>
        /// Removes computed-column expressions from every table whose name is not found in
        /// excludeTableNames and returns them keyed "table__column", so AddDataSetExpression can
        /// put them back. Cleared columns are also made nullable and writable, and those settings
        /// remain after the expressions are restored.
        /// </summary>
        public static Hashtable ClearDataSetExpression(DataSet top50DS,string excludeTableNames)
        {
            Hashtable expressionKey = new Hashtable();
            int dCount = top50DS.Tables.Count;
            for (int i = 0; i < dCount; i++)
            {
                DataTable dt = top50DS.Tables[i];
                string tbName=dt.TableName;
                // excludeTableNames is a plain string and Contains tests for a substring, so with
                // "Orders,Items" a table named "Order" is skipped too; a null string throws.
                if (excludeTableNames.Contains(tbName))
                {
                    continue;
                }
                int cCount = dt.Columns.Count;
                for (int j = 0; j < cCount; j++)
                {
                    if (dt.Columns[j].Expression != string.Empty)
                    {
                        // Hashtable.Add throws on a repeated key. That happens when two table and
                        // column names join to the same text, for example table "a__b" with column
                        // "c" and table "a" with column "b__c".
                        expressionKey.Add(tbName+"__"+dt.Columns[j].ColumnName, dt.Columns[j].Expression);
                        dt.Columns[j].Expression = string.Empty;
                        dt.Columns[j].AllowDBNull = true;
                        dt.Columns[j].ReadOnly = false;
                    }
                }
            }
            return expressionKey;
        }
        /// <summary>
        /// Restores the expressions saved by ClearDataSetExpression to each column whose
        /// "table__column" key is present, using the same substring exclusion. Setting an
        /// expression makes the column computed again, and an expression the table cannot evaluate
        /// throws.
        /// </summary>
        public static void AddDataSetExpression(DataSet ds,Hashtable expressionKey, string excludeTableNames)
        {
            int dCount = ds.Tables.Count;
            for (int i = 0; i < dCount; i++)
            {
                DataTable dt = ds.Tables[i];
                string tbName = dt.TableName;
                int cCount = dt.Columns.Count;
                 if (excludeTableNames.Contains(tbName))
                {
                    continue;
                }
                for (int j = 0; j < cCount; j++ )
                {
                     string keyValue = tbName + "__" + dt.Columns[j].ColumnName;
                     if (expressionKey.Contains(keyValue))
                     {
                         dt.Columns[j].Expression = (string)expressionKey[keyValue];
                     }
                }
            }
        }
        public static string CompressString(string shtml)
        {
            // Removes all white space between one tag's closing bracket and the next opening
            // bracket, so text made only of white space between tags disappears.
            shtml = Regex.Replace(shtml, @">\s+?<", "><");
            // Each CRLF and the white space after it become two spaces; a bare LF is left alone.
            shtml = Regex.Replace(shtml, @"\r\n\s*", "  ");
            // Without Singleline, the dot stops at a newline, so a comment that still holds a bare
            // LF survives. Comments that spanned only CRLF line ends were joined above and are
            // removed.
            shtml = Regex.Replace(shtml, "<!--.*?-->", "");
            // The class [\s|\S] matches any character, so this captures the body's attributes and
            // content and writes them back with a space added after body: "<body class='x'>"
            // becomes "<body  class='x'>" and "<body>" becomes "<body >". IgnoreCase lets <BODY>
            // match, but the tag is rewritten in lower case.
            shtml = Regex.Replace(shtml, "<body([\\s|\\S]*?)>([\\s|\\S]*?)</body>", "<body $1>$2</body>", RegexOptions.IgnoreCase);
            return shtml;   
        }
    }
}
