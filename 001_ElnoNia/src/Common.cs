using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;

using System.Windows.Forms;
using static ElnoNia.Common;

namespace ElnoNia
{
    #region Common Functions
    public static class Common
    {
        /// <summary>
        /// Static fields are shared by the whole process; each one has a single value at a time,
        /// not one per form or per device.
        /// </summary>
        public static string lang = "en";
        public static string country = "us";
        /// <summary>
        /// Starts with no columns; DefineDataTable adds them, and DataGridResize binds grid columns
        /// to them by index.
        /// </summary>
        public static System.Data.DataTable dtGBLPrinterInput = new System.Data.DataTable();
        public static bool bTermsOfUse = false;
        public static bool bPrivacy = false;
        public static bool bNoEWSPwd = false;
        public static string GBLProxyServer;
        public static string GBLProxyPort;
        /// <summary>
        /// Held as a SecureString rather than a plain string; the EWSPwd column of the printer
        /// table uses the same type.
        /// </summary>
        public static SecureString GBLEwsPassword;
        public static string UploadFileName = "DeviceList_Template.csv";
        public static string UploadSheetName = "DeviceList";
        public static Form LastChildform;

        /// <summary>
        /// Explicit values let a cast to int give 1 for YES and 0 for NO.
        /// </summary>
        public enum YESorNO
        {
            YES = 1,
            NO = 0
        }
        /// <summary>
        /// Adds the columns to the shared table, so a second call would fail with a duplicate
        /// column name. Select through Reason take indexes 0 to 6, and DataGridResize relies on
        /// that order.
        /// </summary>
        public static void DefineDataTable()
        {
            dtGBLPrinterInput.Columns.AddRange(new DataColumn[]
                {
                    new DataColumn("Select", typeof(bool)),
                    new DataColumn("PrinterIP", typeof(string)),
                    new DataColumn("HostName", typeof(string)),
                    new DataColumn("EWSPwd",typeof(SecureString)),
                    new DataColumn("Model", typeof(string)),
                    new DataColumn("Status",typeof(string)),
                    new DataColumn("Reason",typeof(string)),
                }
            );
            // Added after AddRange, so it is index 7 and the binding of indexes 0 to 6 stays the
            // same. New rows get ids 1, 2, 3 and so on.
            DataColumn IdColumn = dtGBLPrinterInput.Columns.Add("DeviceId", typeof(int));
            IdColumn.AutoIncrement = true;
            IdColumn.AutoIncrementSeed = 1;
            IdColumn.AutoIncrementStep = 1;

        }

        /// <summary>
        /// Expects a grid with at least nine columns; fewer throws on the index. Grid column 0 is
        /// an Edit column with no data binding. Each later grid column n is bound to table column
        /// n-1: for example, grid column 4 takes the name of table column 3, "EWSPwd".
        /// </summary>
        public static void DataGridResize(ref DataGridView grdExtractResult)
        {


            // RowTemplate only affects rows created after this point, so this must be set before
            // the grid fills.
            grdExtractResult.RowTemplate.Height = 30;
            grdExtractResult.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            grdExtractResult.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            grdExtractResult.Columns[2].Width = 125;

            grdExtractResult.Columns[3].Width = 150;
            grdExtractResult.Columns[4].Width = 150;
            grdExtractResult.Columns[5].Width = 150;


            grdExtractResult.Columns[6].Width = 80;
            grdExtractResult.Columns[7].Width = 200;
            // Grid column 8 is hidden and is not bound in this method.
            grdExtractResult.Columns[8].Visible = false;

            // Translate column head header name
            grdExtractResult.Columns[0].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Edit");
            grdExtractResult.Columns[1].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Select");
            grdExtractResult.Columns[2].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_IP");
            grdExtractResult.Columns[3].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Host");
            grdExtractResult.Columns[4].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Password");
            grdExtractResult.Columns[5].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_PrinterMFP");
            grdExtractResult.Columns[6].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Status");
            grdExtractResult.Columns[7].HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Reason");

            // Translate Modify cell's value
            grdExtractResult.Columns[0].DefaultCellStyle.NullValue = Localization.Instance.GetTranslationFromKey("Pg_Manual_Edit");

            // DataPropertyName takes the live column name from the table, so renaming a column in
            // DefineDataTable carries through here.
            grdExtractResult.Columns[1].DataPropertyName = dtGBLPrinterInput.Columns[0].ColumnName;
            grdExtractResult.Columns[2].DataPropertyName = dtGBLPrinterInput.Columns[1].ColumnName;
            grdExtractResult.Columns[3].DataPropertyName = dtGBLPrinterInput.Columns[2].ColumnName;
            grdExtractResult.Columns[4].DataPropertyName = dtGBLPrinterInput.Columns[3].ColumnName;
            grdExtractResult.Columns[5].DataPropertyName = dtGBLPrinterInput.Columns[4].ColumnName;
            grdExtractResult.Columns[6].DataPropertyName = dtGBLPrinterInput.Columns[5].ColumnName;
            grdExtractResult.Columns[7].DataPropertyName = dtGBLPrinterInput.Columns[6].ColumnName;



        }

        #region Extract Excel

        /// <summary>
        /// Column names come from the first line and every later line becomes a row. Fields are
        /// split on every comma, with no handling for quotes, so a comma inside a value shifts the
        /// fields. Fields past the header count are dropped. A line with fewer fields than the
        /// header throws an index error. An empty file makes ReadLine return null, and the Split
        /// call then throws.
        /// </summary>
        public static DataTable GetCSVData(string strFilePath)
        {
            DataTable dt = new DataTable();
            using (StreamReader sr = new StreamReader(strFilePath))
            {

                string[] headers = sr.ReadLine().Split(',');
                foreach (string header in headers)
                {
                    // Columns added by name alone are strings, and a repeated header name throws a
                    // duplicate column exception.
                    dt.Columns.Add(header);
                }


                // Rows are read until the end of the stream, so a blank last line still becomes a
                // row whose first field is empty, provided the header has only one column.
                while (!sr.EndOfStream)
                {
                    string[] rows = sr.ReadLine().Split(',');
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < headers.Length; i++)
                    {
                        dr[i] = rows[i];
                    }
                    dt.Rows.Add(dr);
                }

            }

            return dt;
        }

        #endregion
    }

    /// <summary>
    /// Holds the selection state and outcome for one printer address.
    /// </summary>
    public class PrinterList
    {
        public bool IsSelected { get; set; }
        public string PrinterIP { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }


    }

    public class DeviceProxy : IDisposable
    {
        // Devices answer HTTPS with self-signed certificates, which DeviceConfig says to accept.
        public static HttpClient m_SnmpOverHttpClient = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => uio.DeviceConfig.IGNORE_CERTIFICATE_VALIDATION || errors == System.Net.Security.SslPolicyErrors.None });
        private static string m_SnmpOverHttpsUrl = @"https://{0}/snmp";
        private static string m_ProxyPortSnmpObjectIdentifier = "1.3.6.1.4.1.11.2.4.3.18.13.0";
        private static string m_ProxyServerSnmpObjectIdentifier = "1.3.6.1.4.1.11.2.4.3.18.12.0";

        public DeviceProxy()
        {
        }

        /// <summary>
        /// Turns the handshake result into a status text: "Valid", "Device Not Supported", "Wrong
        /// Password", or "Device Not Supported : " followed by the result. Exceptions become their
        /// message text instead of escaping, so callers always get a string.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> IsDevicePwdValid(string deviceAddress)
        {
            string sReturn = "";
            try
            {

                string result = await GetCurrentDeviceHandshake(deviceAddress);
                // The result is a status code name from HttpStatusCode.ToString, such as "OK" or
                // "Unauthorized", which the text comparisons match against.
                if (result == "OK")
                {
                    sReturn = "Valid";
                }
                else if (result == "404")
                {
                    sReturn = "Device Not Supported";
                }
                else if ((result == "401") || (result == "403") || (result == "Unauthorized"))// code 403 consider conflict, exception Unauthorized
                {
                    sReturn = "Wrong Password";
                }
                else
                {
                    sReturn = "Device Not Supported : " + result;
                }


            }
            catch (System.Net.WebException ex)
            {
                sReturn = ex.Message;
            }
            catch (Exception ex)
            {
                // The inner exception's message is used first, because transport failures from
                // HttpClient are often wrapped with the cause inside.
                sReturn = ex.InnerException?.Message ?? ex.Message;
            }


            return sReturn;
        }
        /// <summary>
        /// Sends the same read-only SNMP get of the two proxy identifiers used by
        /// GetCurrentDeviceProxyServerSettings. It only reports the HTTP status, so the device's
        /// response body is not parsed.
        /// </summary>
        public static async System.Threading.Tasks.Task<String> GetCurrentDeviceHandshake(string deviceAddress)
        {

            string requestUrl;
            try
            {

                var getRequest = CreateSnmpOverHttpGetRequestMessage(new List<string>
                                                                 {
                                                                     m_ProxyPortSnmpObjectIdentifier,
                                                                     m_ProxyServerSnmpObjectIdentifier});

                requestUrl = string.Format(m_SnmpOverHttpsUrl, deviceAddress);
                var content = new ByteArrayContent(getRequest.ToBytes());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                var postResult = await m_SnmpOverHttpClient.PostAsync(requestUrl, content);

                return postResult.StatusCode.ToString();

            }
            catch (System.Net.WebException ex)
            {
                // A WebException is reported through the status code of the response it carries.
                return ((System.Net.HttpWebResponse)ex.Response).StatusCode.ToString();
            }




        }

        /// <summary>
        /// Reads the device's current proxy values first, then writes the shared GBLProxyServer and
        /// GBLProxyPort. Neither result dictionary is returned, and an exception from either step
        /// passes to the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task PerformProxyServerOperations(string deviceAddress)
        {
            var getResultDictionary = await GetCurrentDeviceProxyServerSettings(deviceAddress);
            var setResultDictionary = await SetCurrentDeviceProxyServerSettings(deviceAddress, GBLProxyServer, GBLProxyPort);
        }

        public static async System.Threading.Tasks.Task<Dictionary<string, string>> GetCurrentDeviceProxyServerSettings(string deviceAddress)
        {
            var getRequest = CreateSnmpOverHttpGetRequestMessage(new List<string>
                                                                 {
                                                                     m_ProxyPortSnmpObjectIdentifier,
                                                                     m_ProxyServerSnmpObjectIdentifier});

            var requestUrl = string.Format(m_SnmpOverHttpsUrl, deviceAddress);
            var content = new ByteArrayContent(getRequest.ToBytes());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var postResult = await m_SnmpOverHttpClient.PostAsync(requestUrl, content);

            // The first SNMP message in the response body supplies the variables. The body is read
            // synchronously with Result inside this async method.
            var variables = new List<Lextm.SharpSnmpLib.Variable>(GetSnmpResponseVariables(postResult.Content.ReadAsByteArrayAsync().Result));

            var returnDictionary = new Dictionary<string, string>();
            foreach (var variable in variables)
            {
                var objectId = variable.Id.ToString();
                var value = variable.Data.ToString();
                // Any identifier other than the server one is stored as "proxyport". Two variables
                // mapping to the same key would make Add throw.
                if (objectId.Equals(m_ProxyServerSnmpObjectIdentifier))
                {
                    returnDictionary.Add("proxyserver", value);
                }
                else
                {
                    returnDictionary.Add("proxyport", value);
                }
            }

            return returnDictionary;
        }

        public static async System.Threading.Tasks.Task<Dictionary<string, string>> SetCurrentDeviceProxyServerSettings(string deviceAddress, string proxyServer, string proxyPort)
        {
            string requestUrl = string.Format(m_SnmpOverHttpsUrl, deviceAddress);

            var stringSetDictionary = new Dictionary<string, string> { { m_ProxyServerSnmpObjectIdentifier, proxyServer } };
            // The port goes out as an SNMP Integer32. A null port converts to 0, and text that is
            // not a number throws a FormatException before any request is sent.
            var intSetDictionary = new Dictionary<string, int> { { m_ProxyPortSnmpObjectIdentifier, Convert.ToInt32(proxyPort) } };

            var setRequest = CreateSnmpOverHttpSetRequestMessage(stringSetDictionary, intSetDictionary);
            var content = new ByteArrayContent(setRequest.ToBytes());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var postResult = await m_SnmpOverHttpClient.PostAsync(requestUrl, content);

            // A set response echoes the variables, so this dictionary has the same shape as the
            // one GetCurrentDeviceProxyServerSettings returns.
            var variables = new List<Lextm.SharpSnmpLib.Variable>(GetSnmpResponseVariables(postResult.Content.ReadAsByteArrayAsync().Result));

            var returnDictionary = new Dictionary<string, string>();
            foreach (var variable in variables)
            {
                var objectId = variable.Id.ToString();
                var value = variable.Data.ToString();
                if (objectId.Equals(m_ProxyServerSnmpObjectIdentifier))
                {
                    returnDictionary.Add("proxyserver", value);
                }
                else
                {
                    returnDictionary.Add("proxyport", value);
                }
            }

            return returnDictionary;
        }

        /// <summary>
        /// All string values are added first as OctetString, then the integer values as Integer32,
        /// and one set message carries all of them.
        /// </summary>
        private static Lextm.SharpSnmpLib.Messaging.SetRequestMessage CreateSnmpOverHttpSetRequestMessage(Dictionary<string, string> stringSetParameters, Dictionary<string, int> intSetParameters)
        {
            var variables = new List<Lextm.SharpSnmpLib.Variable>();

            foreach (var stringSetParameterPair in stringSetParameters)
            {
                variables.Add(new Lextm.SharpSnmpLib.Variable(new Lextm.SharpSnmpLib.ObjectIdentifier(stringSetParameterPair.Key), new Lextm.SharpSnmpLib.OctetString(stringSetParameterPair.Value)));
            }

            foreach (var intSetParameterPair in intSetParameters)
            {
                variables.Add(new Lextm.SharpSnmpLib.Variable(new Lextm.SharpSnmpLib.ObjectIdentifier(intSetParameterPair.Key), new Lextm.SharpSnmpLib.Integer32(intSetParameterPair.Value)));
            }

            return CreateV2SetRequest(variables);
        }

        /// <summary>
        /// Each identifier becomes a variable with no value, which is how an SNMP get asks the
        /// device to fill it in.
        /// </summary>
        private static Lextm.SharpSnmpLib.Messaging.GetRequestMessage CreateSnmpOverHttpGetRequestMessage(IEnumerable<string> oids)
        {
            var variables = new List<Lextm.SharpSnmpLib.Variable>();

            foreach (var oid in oids)
            {
                variables.Add(new Lextm.SharpSnmpLib.Variable(new Lextm.SharpSnmpLib.ObjectIdentifier(oid)));
            }

            return CreateV2GetRequest(variables);
        }

        private static Lextm.SharpSnmpLib.Messaging.GetRequestMessage CreateV2GetRequest(List<Lextm.SharpSnmpLib.Variable> variables)
        {
            // The community string "public" is stored under the name privacy and sent with every
            // v2 get.
            var privacy = new Lextm.SharpSnmpLib.OctetString("public");
            return new Lextm.SharpSnmpLib.Messaging.GetRequestMessage(GenerateBetween0And65535(), Lextm.SharpSnmpLib.VersionCode.V2, privacy, variables);
        }

        private static Lextm.SharpSnmpLib.Messaging.SetRequestMessage CreateV2SetRequest(List<Lextm.SharpSnmpLib.Variable> variables)
        {
            var privacy = new Lextm.SharpSnmpLib.OctetString("public");
            // The set request uses the same community and a fresh random request id as the get
            // builder.
            return new Lextm.SharpSnmpLib.Messaging.SetRequestMessage(GenerateBetween0And65535(), Lextm.SharpSnmpLib.VersionCode.V2, privacy, variables);
        }

        /// <summary>
        /// Gets four random bytes but ToUInt16 reads only the first two, so the id is 0 to 65535.
        /// For example, the bytes 0x34 then 0x12 give 0x1234, which is 4660, on a little-endian
        /// machine.
        /// </summary>
        private static Int32 GenerateBetween0And65535()
        {
            using (var rngCsp = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                var random = new byte[4];
                rngCsp.GetBytes(random);
                return BitConverter.ToUInt16(random, 0);
            }
        }

        /// <summary>
        /// An empty user registry is enough for community-based v2 messages. First throws if the
        /// bytes parse into no message.
        /// </summary>
        private static IEnumerable<Lextm.SharpSnmpLib.Variable> GetSnmpResponseVariables(IEnumerable<byte> bytes)
        {
            var users = new Lextm.SharpSnmpLib.Security.UserRegistry();

            return Lextm.SharpSnmpLib.Messaging.SnmpMessageExtension.Variables(Lextm.SharpSnmpLib.Messaging.MessageFactory.ParseMessages(bytes.ToArray(), users).ToArray().First());
        }

        /// <summary>
        /// The client is static and shared by every caller for the life of the program, so an
        /// instance leaves it open; disposing one never stops later requests.
        /// </summary>
        public void Dispose()
        {
        }
    }
    #endregion



    #region PanelExtension
    /// <summary>
    /// Draws its background with partial alpha so controls beneath show through.
    /// </summary>
    public class ExtendedPanel : Panel
    {

        private const int WS_EX_TRANSPARENT = 0x20;
        /// <summary>
        /// Percentage from 0 to 100, not an alpha byte; OnPaint scales it.
        /// </summary>
        private int opacity = 90;

        public ExtendedPanel()
        {
            // Opaque stops the usual background erase, so only OnPaint's translucent fill is
            // drawn.
            SetStyle(ControlStyles.Opaque, true);

        }
        [System.ComponentModel.DefaultValue(90)]

        public int Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                // Values outside 0 to 100 are rejected before they are stored, so OnPaint always
                // gets an alpha from 0 to 255.
                if (value < 0 || value > 100)
                {
                    throw new System.ArgumentException("value must be between 0 and 100");
                }
                opacity = value;
            }
        }
        protected override CreateParams CreateParams
        {


            get
            {
                CreateParams prms = base.CreateParams;
                // The WS_EX_TRANSPARENT extended style makes windows beneath paint first, so they
                // are visible through the fill.
                prms.ExStyle |= WS_EX_TRANSPARENT;
                return prms;
            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Integer math gives the alpha: 90 * 255 / 100 = 22950 / 100 = 229, while 100 gives
            // 255 and 0 gives 0.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(opacity * 255 / 100, this.BackColor)))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            // Base painting runs after the fill, so anything it draws sits on top of the tint.
            base.OnPaint(e);
        }

    }
    #endregion


}
