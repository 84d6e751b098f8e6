/*
 * WCF service that records and reports time cards by running stored procedures against a SQL
 * database. Every operation follows the same path: it reads positional entries from values into a
 * clsParamBuilder, opens a DatabaseProcess on ConnectionString with _db_SetParameters attached,
 * runs one procedure, and closes and disposes the connection in a finally block. GetUser and
 * GetLaborState return JSON and fall back to "{}" on any exception, while WorkLeave returns a
 * string starting with "SUCCESS|" or "FAILED|".
 */
using GST.Library;
using GST.Components;
using DINS.Library;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Data;
using System.Transactions;
using System.IO;
using System.Drawing;

namespace Service
{
    public class LaborService : ILaborService
    {
        /// <summary>
        /// Taken from the ConnectionString app setting when present, otherwise from the inline
        /// Azure SQL string with encryption on and a 30 second connect timeout.
        /// </summary>
        private string ConnectionString = System.Configuration.ConfigurationManager.AppSettings["ConnectionString"] ?? // db azure
            "Server=tcp:erp-db.example,1433;" +
            "Initial Catalog=<database>;Persist Security Info=False;User ID=<user>;Password=<password>;MultipleActiveResultSets=False;" +
            "Encrypt=True;TrustServerCertificate=False;Connection Timeout=30;";

        /// <summary>
        /// 사용자 정보
        /// </summary>
        /// <param name="values">핸드폰 번호</param>
        public string GetUser(object[] values)
        {
            // Normalizes the number to domestic digits: "+82-10-1234-5678" becomes
            // "0-10-1234-5678" and then "01012345678". These reads sit outside the try, so a short
            // array or a null element throws to the caller instead of returning "{}".
            string no_mobile = values[0].ToString().Replace("+82", "0").Replace("-", "");
            string cd_site = values[1].ToString();

            string result = "{}";

            try
            {
                clsParamBuilder build = new clsParamBuilder(clsParamBuilder.BuilderParamType.LessType);
                build.Add("@NO_MOBILE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, no_mobile);
                build.Add("@CD_SITE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, cd_site);

                DatabaseProcess _db = new DatabaseProcess();
                _db.SystemCode = ConnectionString;
                _db.ConnectionOpen();
                _db.SetParameters += new SetParametersEventHandler(_db_SetParameters);

                try
                {
                    DataSet ds = new DataSet();
                    _db.SelectData(ds, "", "DSAPR_EMPLOYEE_MOBILE_SELECT", build.Render());

                    List<Dictionary<string, object>> result_dict = new List<Dictionary<string, object>>();
                    // Copies each row into a dictionary from column name to value, so the JSON is
                    // an array of objects. No rows gives "[]", while "{}" means an exception was
                    // swallowed.
                    foreach (DataRow Rows in ds.Tables[0].Rows)
                    {
                        Dictionary<string, object> row_dict = new Dictionary<string, object>();
                        foreach (DataColumn Cols in ds.Tables[0].Columns)
                        {
                            row_dict.Add(Cols.ColumnName, Rows[Cols]);
                        }
                        result_dict.Add(row_dict);
                    }

                    result = Newtonsoft.Json.JsonConvert.SerializeObject(result_dict, Newtonsoft.Json.Formatting.Indented);
                }
                finally
                {
                    _db.ConnectionClose();
                    _db.Dispose();
                }

            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// 근로시간등록
        /// </summary>
        /// <param name="img"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = true)]
        public string WorkLeave(byte[] img, object[] values)
        {
            // WCF runs this call inside a transaction scope. The result is "SUCCESS|" plus the
            // stored time, or "FAILED|" plus the exception message for any failure, including
            // undecodable image bytes or a null img.
            string result = "";

            try
            {
                // thumbnil
                Stream readStream = new MemoryStream(img);
                MemoryStream resultStream = new MemoryStream();

                Image image = Image.FromStream(readStream);
                // Scales to a fixed 120 pixel width while keeping the aspect ratio, using decimal
                // arithmetic: a 1200x900 photo gives ratio 0.1 and height 90. Convert.ToInt32
                // rounds a fractional height to the nearest integer.
                decimal newSizeRatio = 120 / Convert.ToDecimal(image.Width);
                int newHeight = Convert.ToInt32(Convert.ToDecimal(image.Height) * newSizeRatio);

                // The API requires an abort callback, but this one never stops the work. The
                // thumbnail is then encoded as JPEG into resultStream.
                Image thumb_image = image.GetThumbnailImage(120, newHeight, () => false, IntPtr.Zero);

                thumb_image.Save(resultStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                byte[] thumnail = resultStream.ToArray();

                // DB
                clsParamBuilder build = new clsParamBuilder(clsParamBuilder.BuilderParamType.MiddleType);
                // values must hold at least seven entries in this order: CD_SITE, NO_MOBILE,
                // CD_GUBUN, latitude, longitude, DS_ADDRESS and ID_INSERT. Latitude and longitude
                // must convert to double.
                build.Add("@CD_SITE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[0].ToString());
                build.Add("@NO_MOBILE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[1].ToString());
                build.Add("@CD_GUBUN ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[2].ToString());
                build.Add("@NO_LATITUDE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.Decimal, Convert.ToDouble(values[3]));
                build.Add("@NO_LONGITUDE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.Decimal, Convert.ToDouble(values[4]));
                build.Add("@DS_ADDRESS ", ParameterDirection.Input, 0, 0, 0, SqlDbType.NVarChar, values[5].ToString());
                // Both the original image and the thumbnail are passed as Base64 text.
                build.Add("@PIC_TIMECARD ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarBinary, Convert.ToBase64String(img));
                build.Add("@PIC_THUMBNAIL ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarBinary, Convert.ToBase64String(thumnail));
                build.Add("@ID_INSERT ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[6].ToString());
                // The procedure fills this output parameter, and its value is read back from the
                // rendered param string after the call.
                build.Add("@DT_TIMEREGION ", ParameterDirection.Output, 0, 0, 0, SqlDbType.DateTime, "");

                Transaction transaction = Transaction.Current;

                DatabaseProcess _db = new DatabaseProcess();
                _db.SystemCode = ConnectionString;
                _db.ConnectionOpen();
                _db.SetParameters += new SetParametersEventHandler(_db_SetParameters);

                try
                {                   
                    string param = build.Render();
                    // param is passed by ref, so the output values set by the procedure come back
                    // in the same string.
                    _db.SaveDataOut("DSBPR_TIMECARD_MOBILE_INSERT", "", "", ref param);

                    string DT_TIMEREGION = new dzz_ucc_Parameters().GetOutParamValue(param, ParameterTypeEnum.DateTime, 9);// 서버에 저장된 출근 시각

                    result = "SUCCESS" + "|" + DT_TIMEREGION;
                }
                finally
                {
                    _db.ConnectionClose();
                    _db.Dispose();
                }
            }
            catch(Exception ex)
            {
                result = "FAILED" + "|" + ex.Message;
            }

            return result;
        }

        public string GetLaborState(object[] values)
        {
            string result = "{}";

            try
            {
                clsParamBuilder build = new clsParamBuilder(clsParamBuilder.BuilderParamType.LessType);
                // values must hold five entries, CD_SITE, DT_WORK, CD_GUBUN, NO_MOBILE and
                // DT_INSERT, all sent as text.
                build.Add("@CD_SITE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[0].ToString());
                build.Add("@DT_WORK ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[1].ToString());
                build.Add("@CD_GUBUN ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[2].ToString());
                build.Add("@NO_MOBILE ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[3].ToString());
                build.Add("@DT_INSERT ", ParameterDirection.Input, 0, 0, 0, SqlDbType.VarChar, values[4].ToString());

                DatabaseProcess _db = new DatabaseProcess();
                _db.SystemCode = ConnectionString;
                _db.ConnectionOpen();
                _db.SetParameters += new SetParametersEventHandler(_db_SetParameters);

                try
                {
                    DataSet ds = new DataSet();
                    _db.SelectData(ds, "", "DSBPR_TIMECARD_MOBILE_SELECT", build.Render());

                    // The whole DataSet is serialized, so the JSON is an object keyed by table
                    // name, each holding an array of row objects. This differs from GetUser's flat
                    // array.
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented);
                }
                finally
                {                 
                    _db.ConnectionClose();
                    _db.Dispose();
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Every operation subscribes this handler to SetParameters; it receives the command and
        /// arguments and changes nothing.
        /// </summary>
        void _db_SetParameters(System.Data.SqlClient.SqlCommand command, SetParametersEventArgs e)
        {
        }

    }
}
