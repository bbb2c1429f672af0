// Stand-in for the outside CompressDataSet library (no registry serves it): keeps a DataSet's
// name, tables, columns and rows in plain serializable arrays and gives the DataSet back.
using System;
using System.Data;

namespace CompressDataSet
{
    /// <summary>
    /// Keeps only names, column types and row values, so constraints, relations and row states are
    /// lost, unlike the library's DataSetSurrogate, which carries them too.
    /// </summary>
    [Serializable]
    public class DataSetSurrogate
    {
        private string _name;
        private string[] _tableNames;
        private string[][] _columnNames;
        private string[][] _columnTypes;
        private object[][][] _rows;

        public DataSetSurrogate(DataSet ds)
        {
            int count = ds.Tables.Count;
            _name = ds.DataSetName;
            _tableNames = new string[count];
            _columnNames = new string[count][];
            _columnTypes = new string[count][];
            _rows = new object[count][][];
            for (int t = 0; t < count; t++)
            {
                DataTable table = ds.Tables[t];
                _tableNames[t] = table.TableName;
                _columnNames[t] = new string[table.Columns.Count];
                _columnTypes[t] = new string[table.Columns.Count];
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    _columnNames[t][c] = table.Columns[c].ColumnName;
                    _columnTypes[t][c] = table.Columns[c].DataType.AssemblyQualifiedName;
                }
                _rows[t] = new object[table.Rows.Count][];
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    _rows[t][r] = table.Rows[r].ItemArray;
                }
            }
        }

        public DataSet ConvertToDataSet()
        {
            DataSet ds = new DataSet(_name);
            for (int t = 0; t < _tableNames.Length; t++)
            {
                DataTable table = ds.Tables.Add(_tableNames[t]);
                for (int c = 0; c < _columnNames[t].Length; c++)
                {
                    table.Columns.Add(_columnNames[t][c], Type.GetType(_columnTypes[t][c]));
                }
                foreach (object[] row in _rows[t])
                {
                    table.Rows.Add(row);
                }
            }
            return ds;
        }
    }
}
