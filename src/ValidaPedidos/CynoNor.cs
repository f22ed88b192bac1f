/*
 * Runs SQL Server stored procedures for callers that supply the procedure name, parameter names,
 * values and connection string as plain strings. One method sends a user name, password and option
 * string and reads back a single output value. The other two add a varchar parameter for each
 * name/value slot that passes its blank test, then either return the whole result set as a
 * DataTable or return only the first cell as a string. Each call opens and closes its own
 * connection, so the class holds no state between calls. Failures come back as data (an error row
 * or an "Error." string) rather than as exceptions, except in the first method.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace CynoNor
{
    /// <summary>
    /// Stateless: every method takes its own connection string and builds a fresh SqlConnection and
    /// SqlCommand, so calls do not depend on each other or on call order.
    /// </summary>
    public class ClSqlQuery
    {
        public string getIsValid(string _sp, string _op, string _UserName, string _Password, string _strConnectionString)
        {
            string _sResult = string.Empty;
            using SqlConnection _cnn = new SqlConnection(_strConnectionString);
            _cnn.Open();
            // @op is created in the collection initializer as varchar(30). The next parameters are
            // added by name and then given values through the name indexer.
            SqlCommand _cmd = new SqlCommand(_sp, _cnn) { Parameters = { { "@op", SqlDbType.VarChar, 30 } } };
            _cmd.CommandType = CommandType.StoredProcedure;
            _cmd.Parameters["@op"].Value = _op;

            _cmd.Parameters.Add("@cve_cliente", SqlDbType.VarChar, 20);
            _cmd.Parameters["@cve_cliente"].Value = _UserName;

            _cmd.Parameters.Add("@PwdInternet", SqlDbType.VarChar, 30);
            _cmd.Parameters["@PwdInternet"].Value = _Password;

            _cmd.Parameters.Add("@Cve_EmpresaCte", SqlDbType.VarChar, 10);
            // Marked as an output so the procedure can write the result into it. Its size of 10
            // limits how much of the returned text is kept.
            _cmd.Parameters["@Cve_EmpresaCte"].Direction = ParameterDirection.Output;
            _cmd.ExecuteNonQuery();
            // Closing before reading is fine because output parameter values are filled in once
            // ExecuteNonQuery has completed.
            _cnn.Close();
            // If the procedure leaves the output as DBNull, ToString yields an empty string, so
            // callers get "" rather than null.
            _sResult = _cmd.Parameters["@Cve_EmpresaCte"].Value.ToString();
            return (_sResult);
        }

        /// <summary>
        /// Runs stored procedure _Option0 with up to eleven optional varchar parameters and returns
        /// all rows it produces. Each slot is a pair (_pOptionN = parameter name, _OptionN =
        /// value).
        /// </summary>
        public DataTable getResumenInfo(string _Option0, string _pOption1, string _Option1, string _pOption2, string _Option2,
            string _pOption3, string _Option3, string _pOption4, string _Option4, string _pOption5, string _Option5,
            string _pOption6, string _Option6, string _pOption7, string _Option7, string _pOption8, string _Option8,
            string _pOption9, string _Option9, string _pOption10, string _Option10, string _pOption11, string _Option11,
            string _strConnectionString)
        {
            DataTable _dt = new DataTable();
            // Not wrapped in using; the connection is closed explicitly on both the success path
            // and the catch path.
            SqlConnection _cnn = new SqlConnection(_strConnectionString);
            try
            {
                _cnn.Open();
                SqlCommand _cmd = new SqlCommand(_Option0, _cnn);
                _cmd.CommandType = CommandType.StoredProcedure;

                // For slots 1 and 2 the test is whether the parameter name is non-blank. Slot 1 is
                // declared varchar(100) and every other slot varchar(300).
                if (_pOption1.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption1, SqlDbType.VarChar, 100);
                    _cmd.Parameters[_pOption1].Value = _Option1;
                }
                if (_pOption2.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption2, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption2].Value = _Option2;
                }
                // From slot 3 onward the test is whether the value is non-blank. For example, with
                // _pOption3="@x" and _Option3="", @x is not sent, and the procedure gets its
                // default for it. A null name or value makes Trim throw, and the catch below turns
                // that into an error table.
                if (_Option3.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption3, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption3].Value = _Option3;
                }
                if (_Option4.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption4, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption4].Value = _Option4;
                }
               

                if (_Option5.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption5, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption5].Value = _Option5;
                }
                if (_Option6.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption6, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption6].Value = _Option6;
                }

                if (_Option7.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption7, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption7].Value = _Option7;
                }
                if (_Option8.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption8, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption8].Value = _Option8;
                }

                if (_Option9.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption9, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption9].Value = _Option9;
                }
                if (_Option10.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption10, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption10].Value = _Option10;
                }
                if (_Option11.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption11, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption11].Value = _Option11;
                }


                // DataTable.Load reads every row of the first result set and takes its columns
                // from the reader's schema, so the table's shape is whatever the procedure
                // returns.
                SqlDataReader _dr = _cmd.ExecuteReader();
                _dt.Load(_dr);
                _cnn.Close();
                return _dt;
            }
            catch (Exception ex)
            {
                // On any failure the method still returns a DataTable, with columns err and
                // descErr and one row, instead of throwing. Callers must inspect the columns to
                // tell an error from data.
                DataTable dTVacia = new DataTable() {Columns = { "err", "descErr" } };
                _cnn.Close();
                DataRow vErr = dTVacia.NewRow();
                // Both columns carry the same exception message with different prefixes.
                vErr["err"] = "error: " + ex.Message;
                vErr["descErr"] = "error 202002: " + ex.Message;
                dTVacia.Rows.Add(vErr);
                return dTVacia;
            }
        }

        /// <summary>
        /// Runs stored procedure _Option0 with up to twenty-nine optional varchar parameters and
        /// returns the first column of the first result row as a string. Any exception is returned
        /// as text beginning "Error. Al actualizar registro.", so success and failure share the
        /// same return type.
        /// </summary>
        public string UpdateRegistro(string _Option0, string _pOption1, string _Option1,  string _pOption2, string _Option2, 
            string _pOption3, string _Option3, string _pOption4, string _Option4, string _pOption5, string _Option5,
            string _pOption6, string _Option6, string _pOption7, string _Option7, string _pOption8, string _Option8, 
            string _pOption9, string _Option9, string _pOption10, string _Option10, string _pOption11, string _Option11,
            string _pOption12, string _Option12, string _pOption13, string _Option13, string _pOption14, string _Option14,
            string _pOption15, string _Option15, string _pOption16, string _Option16, string _pOption17, string _Option17,
            string _pOption18, string _Option18, string _pOption19, string _Option19, string _pOption20, string _Option20,
            string _pOption21, string _Option21, string _pOption22, string _Option22, string _pOption23, string _Option23,
            string _pOption24, string _Option24, string _pOption25, string _Option25, string _pOption26, string _Option26,
            string _pOption27, string _Option27, string _pOption28, string _Option28, string _pOption29, string _Option29,
            string _strConnectionString)
        {
            string _resultado = string.Empty;            
            // The using declaration sits inside the try, so the connection is disposed before the
            // catch block runs.
            try {
                using SqlConnection _cnn = new SqlConnection(_strConnectionString);
                _cnn.Open();

                SqlCommand _cmd = new SqlCommand(_Option0, _cnn);
                _cmd.CommandType = CommandType.StoredProcedure;

                // Slots 1, 2, 11, 12, 21 and 22 are included when their parameter name is
                // non-blank. All other slots are included when their value is non-blank. Slot 1 is
                // varchar(100) and the rest varchar(300).
                if (_pOption1.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption1, SqlDbType.VarChar, 100);
                    _cmd.Parameters[_pOption1].Value = _Option1;
                }
                if (_pOption2.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption2, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption2].Value = _Option2;
                }
                // A value-tested slot with a blank value is omitted even when its name is set. For
                // example, _pOption3="@c", _Option3="  " sends no @c.
                if (_Option3.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption3, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption3].Value = _Option3;
                }
                if (_Option4.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption4, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption4].Value = _Option4;
                }
                if (_Option5.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption5, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption5].Value = _Option5;
                }
                if (_Option6.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption6, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption6].Value = _Option6;
                }
                if (_Option7.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption7, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption7].Value = _Option7;
                }
                if (_Option8.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption8, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption8].Value = _Option8;
                }
                if (_Option9.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption9, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption9].Value = _Option9;
                }
                if (_Option10.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption10, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption10].Value = _Option10;
                }
                // Slot 11 returns to testing the parameter name, as slots 1 and 2 do.
                if (_pOption11.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption11, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption11].Value = _Option11;
                }
                if (_pOption12.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption12, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption12].Value = _Option12;
                }
                if (_Option13.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption13, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption13].Value = _Option13;
                }
                if (_Option14.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption14, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption14].Value = _Option14;
                }
                if (_Option15.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption15, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption15].Value = _Option15;
                }
                if (_Option16.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption16, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption16].Value = _Option16;
                }
                if (_Option17.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption17, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption17].Value = _Option17;
                }
                if (_Option18.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption18, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption18].Value = _Option18;
                }
                if (_Option19.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption19, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption19].Value = _Option19;
                }
                if (_Option20.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption20, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption20].Value = _Option20;
                }
                // Slots 21 and 22 are again tested on the name, not the value.
                if (_pOption21.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption21, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption21].Value = _Option21;
                }
                if (_pOption22.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption22, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption22].Value = _Option22;
                }
                if (_Option23.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption23, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption23].Value = _Option23;
                }
                if (_Option24.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption24, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption24].Value = _Option24;
                }
                if (_Option25.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption25, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption25].Value = _Option25;
                }
                if (_Option26.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption26, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption26].Value = _Option26;
                }
                if (_Option27.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption27, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption27].Value = _Option27;
                }
                if (_Option28.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption28, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption28].Value = _Option28;
                }
                if (_Option29.Trim() != string.Empty) {
                    _cmd.Parameters.Add(_pOption29, SqlDbType.VarChar, 300);
                    _cmd.Parameters[_pOption29].Value = _Option29;
                }

                // The full result set is loaded even though only one cell is used.
                SqlDataReader _dr = _cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(_dr);
                // If the procedure returns no rows, Rows[0] throws and the caller receives the
                // "Error." string with the exception message. A DBNull first cell becomes an empty
                // string.
                _resultado = dt.Rows[0][0].ToString();
                _cnn.Close();
                return _resultado;

            } catch (Exception ex) {
                // The exception detail is only kept as message text. The stack trace and exception
                // type are not passed on.
                return "Error. Al actualizar registro. " + ex.Message;
            }
        }

    }
}
