/*
 * Wraps a remote XML-over-HTTP service. It logs a user in, manages contacts and groups, shares,
 * unshares and lists files, sets icons, creates accounts, and prices, validates and completes
 * print orders. Each public call fills a sorted list of named parameters and sends it through
 * MakeRequest, which adds the logged-in user's email and password, or through MakeRegRequest,
 * which adds no credentials. It then walks the XML reply with a forward-only reader or an
 * XmlDocument. Login must run first for calls that read _currentUser. Most calls catch every
 * exception, write it to the console and return false, null or a default value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

using System.Collections;
using PicMeFramework;
using System.Web;
using PicMeUtils;
using Microsoft.Win32;

namespace ContactProvider
{
    /// <summary>
    /// Holds the two endpoint URLs chosen at construction and the user stored by the last
    /// successful Login, so one instance carries one login session at a time.
    /// </summary>
    public class RestService : IPicMeWebService
    {
        /// <summary>
        /// Thrown by CheckAuth when a reply has no Authentication element or its status is not
        /// true. Login catches it apart from other exceptions so it can report the server's message
        /// and clear the stored user.
        /// </summary>
        internal class AuthException : Exception
        {

            public AuthException(string message)
                : base(message) { }
        }

        /// <summary>
        /// Endpoint used by MakeRequest for account, contact, group, icon and file calls.
        /// </summary>
        string _picMeURL;
        /// <summary>
        /// Endpoint used by MakeRegRequest for the print-order calls (AuthorizePrints,
        /// GetPrintTotals, CompleteOrder).
        /// </summary>
        string _regstrationURL;

        /// <summary>
        /// Set by the constructor; no other code in this class reads it.
        /// </summary>
        IFramework _framework;
        /// <summary>
        /// Null until Login succeeds; Logoff and a failed authentication in Login set it back to
        /// null. Its PrimaryEmail and Password are attached to every MakeRequest call, and GetFiles
        /// and ShareFiles read its UID.
        /// </summary>
        User _currentUser;

        #region PicMeWebServiceMembers
        #region Constructors

        /// <summary>
        /// Chooses the endpoints: registry values, when present, take priority over the built-in
        /// defaults.
        /// </summary>
        public RestService(IFramework framework)
        {
            _framework = framework;

            _picMeURL = null;
            _regstrationURL = null;
            // Opened read-only. When the key does not exist rl is null and both URLs fall through
            // to the defaults below.
            RegistryKey rl = Registry.LocalMachine.OpenSubKey(@"Software\Valdazo\PicMe", false);
            // Use the dev URLs if they are present
            if (rl != null)
            {
                // GetValue returns null for an absent value, so each URL can be overridden on its
                // own while the other keeps its default.
                _picMeURL = (string)rl.GetValue("devRestURL");
                _regstrationURL = (string)rl.GetValue("devRegURL");
            }

            // Applied only when the registry supplied nothing for this URL.
            if (_picMeURL == null)
                _picMeURL = "https://secure.photoshare-service.example/picme/picMeRest.php";
            if (_regstrationURL == null)
                _regstrationURL = "https://secure.photoshare-service.example/registration/index.php";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null when no user is logged in.
        /// </summary>
        public User CurrentUser
        {
            get { return _currentUser; }
        }
        #endregion

        /// <summary>
        /// Reads Group elements from the reader until the closing parentTag element, and leaves the
        /// reader there so the caller's loop can go on. A group is added to the result only when
        /// its closing Group tag is read. A self-closing Group element produces no EndElement node,
        /// so it is never added.
        /// </summary>
        private Group[] GetGroups(string parentTag, XmlTextReader reader)
        {

            List<Group> rval = new List<Group>();
            Group g = null;

            while (reader.Read())
            {
                // Closing tags only finish a group or end the loop. All other closing tags, such
                // as that of GroupName, are skipped by the continue.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "Group")
                    {
                        if (g != null)
                            rval.Add(g);
                    }
                    else
                        if (reader.Name == parentTag)
                            break;
                    continue;
                }

                // Text and whitespace nodes have an empty Name, so only element names reach the
                // cases below.
                switch (reader.Name)
                {

                    case "Group":
                        // A new Group replaces the one being built. Child elements are assumed to
                        // follow a Group opening tag, because g is null before the first one.
                        g = new Group();
                        break;
                    case "GroupName":
                        g.FirstName = HttpUtility.UrlDecode(reader.ReadString());
                        break;
                    case "NewContent":
                        // Convert.ToBoolean accepts "true" or "false" in any letter case; any
                        // other text throws FormatException out to the caller.
                        g.NewContent = Convert.ToBoolean(reader.ReadString());
                        break;
                    case "IconURL":
                        g.SetIconURL(HttpUtility.UrlDecode(reader.ReadString()));
                        break;
                    case "GroupID":
                        // Malformed text makes the Guid constructor throw, and nothing here
                        // catches it.
                        g.UID = new Guid(reader.ReadString());
                        break;
                    case "Contacts":
                        // GetUsers reads up to and including the closing Contacts tag, so this
                        // loop picks up again inside the same group.
                        g.Users = GetUsers("Contacts", reader);
                        break;
                    // Device values come from attributes of the Device element itself. A missing
                    // DisplayHeight or DisplayWidth gives Convert.ToInt32(null), which is 0.
                    case "Device":

                        PicMeDevice pdev = new PicMeDevice();
                        pdev.DeviceID = reader.GetAttribute("DeviceID");
                        pdev.SerialNumber = reader.GetAttribute("SN");
                        pdev.DisplayHeight = Convert.ToInt32(reader.GetAttribute("DisplayHeight"));
                        pdev.DisplayWidth = Convert.ToInt32(reader.GetAttribute("DisplayWidth"));
                        pdev.PartnerID = reader.GetAttribute("PartnerID");


                        AdditionalData addData = new AdditionalData("PicMeDevice", pdev);
                        // Stored under the key "PicMeDevice", the same key UpdateGroup uses for
                        // the device in its reply.
                        g.SetAdditionalData(addData);
                        break;
                    case "error":
                        // A server error element stops parsing. The exception is not caught here;
                        // the caller's handler deals with it.
                        throw new Exception(reader.ReadString());
                }
            }

            return rval.ToArray();
        }

        /// <summary>
        /// Builds a ValidateCard document from the serialized card, then the billing address, then
        /// a Total element. total.ToString() follows the current culture, so 12.5 is written as
        /// "12.5" or "12,5" depending on the machine's settings.
        /// </summary>
        private string GenerateValidateXML(CreditCard card, AddressInfo billing, decimal total)
        {
            string rval = "<ValidateCard>";

            // The runtime type is passed, so XMLUtil serializes the actual object type. A null
            // card or billing throws here.
            rval += XMLUtil.GetXML(card, card.GetType(), false, false);
            rval += XMLUtil.GetXML(billing, billing.GetType(), false, false);

            rval += "<Total>" + total.ToString() + "</Total>";

            rval += "</ValidateCard>";

            return rval;
        }

        /// <summary>
        /// Posts orderXML as "data" to AuthorizePrints on the registration endpoint. It returns
        /// true with the TransactionID text in responseVal. It returns false with the server's
        /// error text, or false with null when any exception occurs.
        /// </summary>
        internal bool ValidateOrder(string orderXML, out string responseVal)
        {
            bool bError = false;
            responseVal = null;

            SortedList<string, string> list = new SortedList<string, string>(1);

            #region Setup Params
            list.Add("data", orderXML);
            #endregion

            WebResponse response = null;
            Stream stream = null;
            List<SharedFile> returnVal = new List<SharedFile>();
            try
            {
                // Goes to the registration endpoint with no credentials, passing encode as false
                // like the other registration calls.
                response = MakeRegRequest("AuthorizePrints", list, false);
                stream = response.GetResponseStream();


                // Copies the reply into memory and echoes it to the console. DumpStreamContents
                // closes the network stream, so from here on stream is the MemoryStream.
                stream = DumpStreamContents(stream, true);
                // The response is released as soon as the body is buffered; the finally block
                // closes it again.
                response.Close();

                XmlDocument doc = new XmlDocument();
                // With no resolver, the document does not fetch DTDs or external entities named in
                // the reply.
                doc.XmlResolver = null;
                doc.Load(stream);
                // The leading // lets RegistrationResult sit at any depth in the reply.
                XmlNode errorNode = doc.SelectSingleNode("//RegistrationResult/error");
                if (errorNode != null)
                {
                    responseVal = errorNode.InnerText;
                    bError = true;
                } else
                    responseVal = doc.SelectSingleNode("//RegistrationResult/TransactionID").InnerText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                bError = true;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            // bError marks failure, so the result is its inverse.
            return !bError;
        }

        /// <summary>
        /// Posts orderItemXML to GetPrintTotals and takes the first PricingOption whose shipping,
        /// tax, total and type attributes all read correctly. If none does, the out values stay 0
        /// or null and the result is false.
        /// </summary>
        public bool GetTotals(string orderItemXML, out decimal shipping, out decimal tax, out decimal total, out string shippingCode)
        {
            // Starts as an error, unlike the other order calls: success is set only when an Option
            // parses in full.
            bool bError = true;
            shipping = 0.0M;
            tax = 0.0M;
            total = 0.0M;
            shippingCode = null;

            SortedList<string, string> list = new SortedList<string, string>(1);

            #region Setup Params
            list.Add("data", orderItemXML);
            #endregion

            WebResponse response = null;
            Stream stream = null;
            List<SharedFile> returnVal = new List<SharedFile>();
            try
            {
                response = MakeRegRequest("GetPrintTotals", list, false);
                stream = response.GetResponseStream();


                stream = DumpStreamContents(stream, true);
                response.Close();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(stream);
                string strNumVal = null;
                // Example: if the first Option has no tax attribute, the indexer returns null and
                // .Value throws. The inner catch swallows that and the loop tries the second
                // Option.
                XmlNodeList sNodes = doc.SelectNodes("//RegistrationResult/PricingOptions/Option");
                foreach (XmlNode node in sNodes)
                {
                    try
                    {
                        strNumVal = node.Attributes["shipping"].Value;
                        decimal loc_shipping = Convert.ToDecimal(strNumVal);

                        strNumVal = node.Attributes["tax"].Value;
                        decimal loc_tax = Convert.ToDecimal(strNumVal);

                        strNumVal = node.Attributes["total"].Value;
                        decimal loc_total = Convert.ToDecimal(strNumVal);

                        string loc_strShipping = node.Attributes["type"].Value;

                        // The outputs are assigned only after all four values parse, so they never
                        // mix values from two different options.
                        shipping = loc_shipping;
                        tax = loc_tax;
                        total = loc_total;
                        shippingCode = loc_strShipping;
                        bError = false;
                        // The first option that parses wins; any options after it are ignored.
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                bError = true;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return !bError;
        }


        /// <summary>
        /// Sends a transaction ID, as returned by ValidateOrder, together with the order XML to
        /// CompleteOrder. It returns true with the Receipt text, or false with the server error
        /// text. On an exception it returns false and leaves responseVal null.
        /// </summary>
        internal bool CompleteOrder(string transactionID, string orderXML, out string responseVal)
        {
            bool bError = false;
            responseVal = null;

            SortedList<string, string> list = new SortedList<string, string>(2);

            #region Setup Params
            list.Add("transactionID", transactionID);
            list.Add("order", orderXML);
            #endregion

            WebResponse response = null;
            Stream stream = null;
            List<SharedFile> returnVal = new List<SharedFile>();
            try
            {
                response = MakeRegRequest("CompleteOrder", list, false);
                stream = response.GetResponseStream();


                stream = DumpStreamContents(stream, true);
                response.Close();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(stream);
                XmlNode errorNode = doc.SelectSingleNode("//RegistrationResult/error");
                if (errorNode != null)
                {
                    responseVal = errorNode.InnerText;
                    bError = true;
                } else
                    responseVal = doc.SelectSingleNode("//RegistrationResult/Receipt").InnerText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                bError = true;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return !bError;
        }

        /// <summary>
        /// Reads the attributes of each PrintProduct element until the closing parentTag element.
        /// Any exception, including one raised for a server error element, is swallowed and the
        /// products read so far are returned. Example: if the third product's Price is "abc", the
        /// result holds the first two products and the reader is left partway through the subtree.
        /// </summary>
        private PrintProduct[] GetPrintProducts(string parentTag, XmlTextReader reader)
        {
            List<PrintProduct> rval = new List<PrintProduct>();
            PrintProduct pp = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == parentTag)
                            break;
                        continue;
                    }

                    switch (reader.Name)
                    {
                        case "PrintProduct":
                            pp = new PrintProduct();
                            // Products are added at their opening tag, not their closing tag as in
                            // GetGroups, so self-closing PrintProduct elements are counted.
                            pp.ProductID = reader.GetAttribute("ProductID");
                            pp.Name = reader.GetAttribute("Name");
                            // A missing Price attribute becomes Convert.ToDecimal(null), which is
                            // 0.
                            pp.Price = Convert.ToDecimal(reader.GetAttribute("Price"));
                            rval.Add(pp);
                            break;
                        case "error":
                            throw new Exception(reader.ReadString());
                    }
                }
            }
            catch (Exception)
            {
            }


            return rval.ToArray();
        }

        /// <summary>
        /// Same walk as GetGroups, but for Contact elements. A user is added at its closing Contact
        /// tag, and the reader stops on the closing parentTag element.
        /// </summary>
        private User[] GetUsers(string parentTag, XmlTextReader reader)
        {
            List<User> rval = new List<User>();
            User u = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "Contact")
                    {
                        if (u != null)
                            rval.Add(u);
                    }
                    else
                        if (reader.Name == parentTag)
                            break;
                    continue;
                }

                switch (reader.Name)
                {

                    case "Contact":
                        u = new User();
                        break;
                    case "FirstName":
                        // Names arrive URL-encoded and are decoded here; Email below is taken as
                        // is.
                        u.FirstName = HttpUtility.UrlDecode(reader.ReadString());
                        break;
                    case "LastName":
                        u.LastName = HttpUtility.UrlDecode(reader.ReadString());
                        break;
                    case "Email":
                        u.PrimaryEmail = reader.ReadString();
                        break;
                    case "UserID":
                        u.UID = new Guid(reader.ReadString());
                        break;
                    case "LastUpdate":
                        // Parsed with the current culture's date rules; text that does not parse
                        // throws FormatException out to the caller.
                        u.LastUpdate = Convert.ToDateTime(reader.ReadString());
                        break;
                    case "IconURL":
                        u.SetIconURL(HttpUtility.UrlDecode(reader.ReadString()));
                        break;
                    case "NewContent":
                        u.NewContent = Convert.ToBoolean(reader.ReadString());
                        break;
                    case "error":
                        throw new Exception(reader.ReadString());
                }
            }

            return rval.ToArray();

        }

        /// <summary>
        /// Reads the whole source stream as text and writes it into a MemoryStream, optionally
        /// echoing it to the console. It closes the source and returns the memory copy set back to
        /// its start. Callers can then close the response before parsing. The text is decoded by
        /// StreamReader, which uses UTF-8 unless it finds a byte-order mark, and is written back by
        /// StreamWriter as UTF-8.
        /// </summary>
        private Stream DumpStreamContents(Stream stream, bool writeOut)
        {
            StreamReader reader = new StreamReader(stream);

            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms);

            string s;

            s = reader.ReadToEnd();
            writer.Write(s);
            if (writeOut)
                Console.Write(s);

            // Flush before rewinding; otherwise the writer's buffer may not have reached ms yet.
            writer.Flush();
            // Rewound so the XML reader starts at the first byte, not at the end where the writer
            // stopped.
            ms.Seek(0, SeekOrigin.Begin);

            reader.Close();
            stream.Close();

            return ms;
        }

        /// <summary>
        /// Moves the reader forward to the first Authentication element anywhere in the reply and
        /// leaves it there for the caller. Elements before it are skipped and cannot be read
        /// afterwards. It throws AuthException if no such element exists, or if status does not
        /// read as true. A missing status attribute gives Convert.ToBoolean(null), which is false.
        /// </summary>
        private void CheckAuth(XmlTextReader reader)
        {
            bool bFound = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Authentication")
                {
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
                throw new AuthException("Missing Authentication element. Please try again.");

            string authStatus = reader.GetAttribute("status");
            bool stat = Convert.ToBoolean(authStatus);
            if (!stat)
            {
                // The server's error attribute becomes the exception message; if that attribute is
                // absent, the message is null.
                throw new AuthException(reader.GetAttribute("error"));
            }
        }

        #region Interface Implementation
        /// <summary>
        /// Clears only the local session; no request is sent to the server.
        /// </summary>
        public void Logoff()
        {
            _currentUser = null;
        }

        /// <summary>
        /// Sends the email and password to Login and fills a LoginReturn with profile, contacts,
        /// groups and default print products. MakeRequest also attaches whatever credentials
        /// _currentUser already holds, which are none on a first login. On success the given email
        /// and password become the session credentials for later calls.
        /// </summary>
        public LoginReturn Login(string email, string pw)
        {
            LoginReturn rval = new LoginReturn();

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>();
            list.Add("email", email);
            list.Add("pw", pw);

            #endregion

            WebResponse response = null;
            Stream stream = null;
            try
            {
                response = MakeRequest("Login", list, true);
                stream = response.GetResponseStream();

                // Buffered without console echo, so the reply is not printed.
                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                // Throws AuthException on a rejected login, which goes straight to the first catch
                // with loginSuccessful still unset.
                CheckAuth(reader);
                // Set once authentication passes; a later Status element in the reply can still
                // overwrite it.
                rval.loginSuccessful = true;

                // Reads the rest of the reply. Contacts, Groups and PrintProducts hand the reader
                // to helpers that read their whole subtree and return it positioned at the closing
                // tag.
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "IconURL":
                                rval.iconURL = HttpUtility.UrlDecode(reader.ReadString());
                                break;
                            case "LastUpdate":
                                rval.LastUpdate = Convert.ToDateTime(reader.ReadString());
                                break;
                            case "UserID":
                                rval.UserID = new Guid(reader.ReadString());
                                break;
                            case "FirstName":
                                rval.FirstName = HttpUtility.UrlDecode(reader.ReadString());
                                break;
                            case "LastName":
                                rval.LastName = HttpUtility.UrlDecode(reader.ReadString());
                                break;
                            case "Contacts":
                                rval.Contacts = GetUsers("Contacts", reader);
                                break;
                            case "Groups":
                                rval.Groups = GetGroups("Groups", reader);
                                break;
                            case "Status":
                                rval.loginSuccessful = Convert.ToBoolean(reader.ReadString());
                                break;
                            case "AccountType":
                                rval.accountType = Convert.ToInt32(reader.ReadString());
                                break;
                            case "PrintProducts":
                                rval.defaultProducts = GetPrintProducts("PrintProducts", reader);
                                break;
                            // The server text is stored before throwing, so the general catch
                            // below keeps it instead of putting in the generic message.
                            case "error":
                                rval.error = reader.ReadString();
                                throw new Exception(rval.error);
                        }
                    }
                }
            }
            catch (AuthException a)
            {
                // Carries the error attribute from CheckAuth.
                rval.error = a.Message;
                rval.loginSuccessful = false;
                // Only an authentication failure clears the session. The general catch leaves any
                // previous _currentUser in place.
                _currentUser = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // Example: a network failure leaves error null, so the generic text is used; a
                // server error element has already filled error, so that text is kept.
                if (rval.error == null || rval.error.Length == 0)
                    rval.error = "Error connecting to PicMe. Please try again.";
                rval.loginSuccessful = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            // Rebuilt from the parsed reply plus the email and password the caller passed in.
            // Those are what MakeRequest sends on every later call.
            if (rval.loginSuccessful)
            {
                _currentUser = new User();
                _currentUser.FirstName = rval.FirstName;
                _currentUser.LastName = rval.LastName;
                _currentUser.UID = rval.UserID;
                _currentUser.Password = pw;
                _currentUser.PrimaryEmail = email;
                _currentUser.SetIconURL(rval.iconURL);
            }

            return rval;
        }

        /// <summary>
        /// True only when a user is stored and its UID is not Guid.Empty.
        /// </summary>
        public bool LoggedIn()
        {
            return _currentUser != null && _currentUser.UID != Guid.Empty;
        }

        /// <summary>
        /// Sends the file IDs and contact IDs as semicolon-separated lists and returns the server's
        /// UnshareFilesResult. It returns false on any failure or if that element is missing. A
        /// null array throws before the try block, so that exception reaches the caller.
        /// </summary>
        public bool UnshareFiles(Guid[] fileIDs, Guid[] contactIDs)
        {
            bool rval = false;
            string fileList = "";

            foreach(Guid g in fileIDs)
                fileList += g.ToString() + ";";
            string contactList = "";
            foreach(Guid g in contactIDs)
                contactList += g.ToString() + ";";

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(2);
            list.Add("files", fileList);
            list.Add("users", contactList);
            #endregion

            WebResponse response = null;
            Stream stream = null;
            XmlTextReader reader;
            try
            {
                response = MakeRequest("UnshareFiles", list, true);
                stream = response.GetResponseStream();

                // Parsed straight from the network stream, without buffering.
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                CheckAuth(reader);

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "UnshareFilesResult":
                                rval = Convert.ToBoolean(reader.ReadString());
                                break;
                            case "error":
                                throw new Exception(reader.ReadString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return rval;
        }

        /// <summary>
        /// Builds a ShareFiles document by string concatenation, posts it as "data", and returns
        /// one SharedFile per file element in the reply. Each result carries the requested user IDs
        /// and the thumbnail, screen and original URLs. It returns null on any failure, which is
        /// not the same as an empty array.
        /// </summary>
        public SharedFile[] ShareFiles(Guid[] userIDs, SharedCollectionItem[] items)
        {
            string data = "<ShareFiles>";

            #region Setup Contacts
            data += "<Contacts>";

            foreach (Guid g in userIDs)
                data += "<ContactID>" + g.ToString() + "</ContactID>";

            data += "</Contacts>";
            #endregion

            #region Setup Files
            data += "<Files>";
            Guid ownerID;
            foreach (SharedCollectionItem item in items)
            {
                data += "<file ";
                ownerID = item.OwnerID;
                // Items with no owner are sent as owned by the logged-in user. If no user is
                // logged in, _currentUser is null and the exception escapes, because this loop
                // runs before the try block.
                if(ownerID.Equals(Guid.Empty))
                    ownerID = _currentUser.UID;

                data += "OwnerID='" + ownerID.ToString() + "' ";

                data += "FileID='" + item.ItemID.ToString() + "' ";

                data += "ParentCollection='" + item.ParentID.ToString() + "' ";
                
                // HtmlEncode escapes quotes, ampersands and angle brackets, so the name stays
                // inside its double-quoted attribute. Caption is URL-encoded instead.
                data += "OriginalFilename=\"" + HttpUtility.HtmlEncode(item.Name) + "\" ";
                if (item.Caption != null)
                    data += "Caption=\"" + HttpUtility.UrlEncode(item.Caption) + "\" ";
                // Each file is written as a self-closing element carrying only attributes.
                data += "/>";
            }
            data += "</Files>";
            #endregion

            data += "</ShareFiles>";

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(1);
            list.Add("data", data);
            #endregion



            WebResponse response = null;
            Stream stream = null;
            List<SharedFile> returnVal = new List<SharedFile>();
            try
            {
                response = MakeRequest("ShareFiles", list, true);
                stream = response.GetResponseStream();


                stream = DumpStreamContents(stream, true);
                response.Close();
                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                CheckAuth(reader);
                // A placeholder exists before any file element is read; results are added only at
                // a closing file tag.
                SharedFile file = new SharedFile();
                file.UserIDs = userIDs;
                string size;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // A self-closing file element in the reply produces no EndElement, so it
                        // is not added.
                        if (reader.Name == "file")
                            returnVal.Add(file);
                        continue;
                    }

                    switch (reader.Name)
                    {
                        case "file":
                            file = new SharedFile();
                            file.fileID = new Guid(reader.GetAttribute("FileID"));
                            file.UserIDs = userIDs;
                            break;
                        case "url":
                            size = reader.GetAttribute("size");

                            // Size codes are "t", "s" and "o", the same letters StringToImageSize
                            // maps. A url with any other size is skipped without reading its text.
                            if (size == "t")
                                file.thumbnailURL = HttpUtility.UrlDecode(reader.ReadString());
                            else if (size == "s")
                                file.screenURL = HttpUtility.UrlDecode(reader.ReadString());
                            else if (size == "o")
                                file.originalURL = HttpUtility.UrlDecode(reader.ReadString());
                            break;
                        case "info":
                            string info = reader.ReadString();
                            Console.WriteLine();
                            break;
                        case "error":
                            throw new Exception(reader.ReadString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // Null tells the caller the whole call failed, as opposed to an empty array.
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return returnVal.ToArray();
        }

        /// <summary>
        /// Asks for the logged-in user's account details with no parameters and reads them from the
        /// attributes of the AccountInfo element. It returns null on any failure. If the reply
        /// authenticates but has no AccountInfo element, it returns an AccountInfo with default
        /// field values.
        /// </summary>
        public AccountInfo GetAccountInfo()
        {
            AccountInfo rval = new AccountInfo();

            WebResponse response = null;
            Stream stream = null;
            XmlTextReader reader;
            try
            {
                response = MakeRequest("GetAccountInfo", null, true);
                stream = response.GetResponseStream();

                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                CheckAuth(reader);

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "AccountInfo":
                                // A missing UserID attribute makes new Guid(null) throw, so the
                                // whole call returns null. Missing numeric attributes become 0
                                // through Convert.ToInt32(null).
                                rval.userID = new Guid(reader.GetAttribute("UserID"));
                                rval.lastName = HttpUtility.UrlDecode(reader.GetAttribute("LastName"));
                                rval.firstName = HttpUtility.UrlDecode(reader.GetAttribute("FirstName"));
                                rval.accountType = Convert.ToInt32(reader.GetAttribute("AccountType"));
                                rval.accountDescription = reader.GetAttribute("AccountDescription");
                                rval.fileLimit = Convert.ToInt32(reader.GetAttribute("FileLimit"));
                                rval.filesShared = Convert.ToInt32(reader.GetAttribute("FilesShared"));
                                rval.email = reader.GetAttribute("Email");
                                rval.upgradeURL = HttpUtility.UrlDecode(reader.GetAttribute("UpgradeURL"));
                                rval.shareQuality = reader.GetAttribute("ShareQuality");
                                break;
                        }
                    }
                }
            }
            catch (AuthException a)
            {
                // Authentication failures are handled the same way as other errors here: logged,
                // then null.
                Console.WriteLine(a.Message);
                Console.WriteLine(a.StackTrace);
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return rval;
        }

        /// <summary>
        /// Guid.Empty means no groupID parameter is sent, so the request is about the user's own
        /// icon.
        /// </summary>
        public DateTime SetUserIcon(byte[] img)
        {
            return SetUserIcon(img, Guid.Empty);
        }

        /// <summary>
        /// Two steps: ask the server for an upload URL and a LastUpdate time, then post the image
        /// bytes to that URL. The post runs outside the try block, so its exceptions reach the
        /// caller. If no LastUpdate arrives, the result is new DateTime(0), the minimum DateTime
        /// value.
        /// </summary>
        public DateTime SetUserIcon(byte[] img, Guid groupID)
        {
            DateTime dt = new DateTime(0);

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(0);
            // groupID is added only when it is not Guid.Empty, so the parameter list may be empty.
            if (groupID != Guid.Empty)
                list.Add("groupID", groupID.ToString());
            #endregion

            WebResponse response = null;
            Stream stream = null;

            string url = null;
            try
            {
                response = MakeRequest("SetUserIcon", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                // Matches on Name alone, whatever the node type, and keeps the last IconURL and
                // LastUpdate found.
                while (reader.Read())
                {
                    if (reader.Name == "IconURL")
                    {
                        url = HttpUtility.UrlDecode(reader.ReadString());
                    }
                    else if (reader.Name == "LastUpdate")
                    {
                        dt = Convert.ToDateTime(reader.ReadString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            // The upload runs only if the reply held an IconURL; otherwise img is never sent.
            if (url != null)
                WebUtils.PostBytesToURL(img, url);

            return dt;
        }

        /// <summary>
        /// Deletes a contact. It returns false when DeleteContactResult is not exactly "true" (a
        /// case-sensitive compare, unlike the Convert.ToBoolean used elsewhere), on a server error,
        /// or on any exception. A reply with neither element still yields true.
        /// </summary>
        public bool DeleteContact(Guid contactID)
        {
            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(1);
            list.Add("contactID", contactID.ToString());
            #endregion

            WebResponse response = null;
            Stream stream = null;
            XmlTextReader reader;
            try
            {
                response = MakeRequest("DeleteContact", list, true);
                stream = response.GetResponseStream();

                // Buffered with console echo on.
                stream = DumpStreamContents(stream, true);
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "DeleteContactResult":
                                if (reader.ReadString() != "true")
                                    return false;
                                break;
                            case "error":
                                throw new Exception(reader.ReadString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return true;
        }

        /// <summary>
        /// Same request-and-check flow as DeleteContact, for a group, without echoing the reply.
        /// </summary>
        public bool DeleteGroup(Guid groupID)
        {
            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(1);
            list.Add("groupID", groupID.ToString());
            #endregion

            WebResponse response = null;
            Stream stream = null;
            XmlTextReader reader;
            try
            {
                response = MakeRequest("DeleteGroup", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "DeleteGroupResult":
                                if (reader.ReadString() != "true")
                                    return false;
                                break;
                            case "error":
                                throw new Exception(reader.ReadString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return true;
        }

        /// <summary>
        /// Leaves the group's device unchanged by passing null.
        /// </summary>
        public Group UpdateGroup(Guid groupID, string groupName, Guid[] memberIDs, string[] memberEmails)
        {
            return UpdateGroup(groupID, groupName, memberIDs, memberEmails, null);
        }

        /// <summary>
        /// Sends a group's name, member IDs and member emails, plus its ID when not empty and
        /// device fields when device is a PicMeDevice, then reads the group back from the reply.
        /// Objects of any other type are ignored by the as cast. It returns null on any failure.
        /// </summary>
        public Group UpdateGroup(Guid groupID, string groupName, Guid[] memberIDs, string[] memberEmails, object device)
        {
            PicMeDevice pdev = device as PicMeDevice;

            string idList = "";

            foreach (Guid member in memberIDs)
                idList += member.ToString() + ";";

            // Removes separators at both ends. Example: two IDs give "id1;id2;" and then
            // "id1;id2"; empty arrays give "".
            idList = idList.Trim(new char[] { ';' });

            string emailList = "";
            foreach (string email in memberEmails)
                emailList += email + ";";

            emailList = emailList.Trim(new char[] { ';' });

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(4);

            // SortedList.Add throws ArgumentException on a repeated key; each key here is added at
            // most once.
            list.Add("groupName", groupName);
            list.Add("contactIDs", idList);
            list.Add("contactEmails", emailList);

            if (Guid.Empty != groupID)
                list.Add("groupID", groupID.ToString());


            if (pdev != null)
            {
                list.Add("deviceSN", pdev.SerialNumber);
                list.Add("devicePartnerID", pdev.PartnerID);
                list.Add("deviceHeight", pdev.DisplayHeight.ToString());
                list.Add("deviceWidth", pdev.DisplayWidth.ToString());
            }
            #endregion

            WebResponse response = null;
            Stream stream = null;

            Group rval = new Group();
            try
            {
                response = MakeRequest("UpdateGroup", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, true);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "GroupName":
                                // Taken as sent, not URL-decoded as GetGroups does with GroupName.
                                rval.FirstName = reader.ReadString();
                                break;
                            case "GroupID":
                                rval.UID = new Guid(reader.ReadString());
                                break;
                            case "GroupOwnerID":
                                rval.GroupOwner = new Guid(reader.ReadString());
                                break;
                            case "Contacts":
                                // GetUsers reads up to the closing Contacts tag, so the loop goes
                                // on with the rest of the group.
                                rval.Users = GetUsers("Contacts", reader);
                                break;
                            case "error":
                                throw new Exception(reader.ReadString());
                            // Read the same way as in GetGroups and stored under the same
                            // "PicMeDevice" key.
                            case "Device":

                                PicMeDevice replyDevice = new PicMeDevice();
                                replyDevice.DeviceID = reader.GetAttribute("DeviceID");
                                replyDevice.SerialNumber = reader.GetAttribute("SN");
                                replyDevice.DisplayHeight = Convert.ToInt32(reader.GetAttribute("DisplayHeight"));
                                replyDevice.DisplayWidth = Convert.ToInt32(reader.GetAttribute("DisplayWidth"));
                                replyDevice.PartnerID = reader.GetAttribute("PartnerID");


                                AdditionalData addData = new AdditionalData("PicMeDevice", replyDevice);
                                rval.SetAdditionalData(addData);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return rval;
        }

        /// <summary>
        /// Sends a first name, email and message to AddContact and builds a User from the reply. It
        /// returns null on any failure. A reply with no user fields still returns an empty User.
        /// </summary>
        public User AddContact(string firstName, string email, string message)
        {
            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(3);
            list.Add("firstName", firstName);
            list.Add("contactEmail", email);
            list.Add("message", message);
            #endregion

            WebResponse response = null;
            Stream stream = null;

            User rval = new User();
            try
            {
                response = MakeRequest("AddContact", list, true);
                stream = response.GetResponseStream();
                
                // Parsed straight from the network stream without buffering.
                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "FirstName":
                                rval.FirstName = reader.ReadString();
                                if (rval.FirstName != null)
                                    rval.FirstName = HttpUtility.UrlDecode(rval.FirstName);
                                break;
                            case "LastName":
                                rval.LastName = reader.ReadString();
                                if (rval.LastName != null)
                                    rval.LastName = HttpUtility.UrlDecode(rval.LastName);
                                break;
                            case "Email":
                                rval.PrimaryEmail = reader.ReadString();
                                break;
                            case "UserID":
                                rval.UID = new Guid(reader.ReadString());
                                break;
                            case "LastUpdate":
                                rval.LastUpdate = Convert.ToDateTime(reader.ReadString());
                                break;

                            case "error":
                                throw new Exception(reader.ReadString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return rval;
        }

        /// <summary>
        /// Reports a finished upload for fileID. It returns the first ConfirmUploadResult read as a
        /// boolean, and false if that element is missing, unreadable, or the request fails.
        /// </summary>
        public bool ConfirmUpload(Guid fileID)
        {
            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(1);
            list.Add("fileID", fileID.ToString());
            #endregion

            WebResponse response = null;
            Stream stream = null;

            bool success = false;
            try
            {
                response = MakeRequest("ConfirmUpload", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement && reader.Name == "ConfirmUploadResult")
                    {
                        success = Convert.ToBoolean(reader.ReadString());
                        // Stops at the first result element, so nothing after it is read.
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return success;
        }

        /// <summary>
        /// Sends the six sign-up fields to CreateAccount and reads the success and error attributes
        /// of the CreateAccountResult element. Any exception replaces the result with a generic
        /// connection error and bSuccess false.
        /// </summary>
        public CreateAccountResult CreateAccount(string firstName, string lastName, string email, string pw, string pw2, string referrer)
        {
            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(6);
            list.Add("firstName", firstName);
            list.Add("lastName", lastName);
            list.Add("email", email);
            list.Add("pw", pw);
            list.Add("pw2", pw2);
            list.Add("referrer", referrer);
            #endregion

            WebResponse response = null;
            Stream stream = null;

            CreateAccountResult rval = new CreateAccountResult();
            rval.bSuccess = false;
            rval.error = null;

            try
            {
                response = MakeRequest("CreateAccount", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement && reader.Name == "CreateAccountResult")
                    {
                        string parsed = reader.GetAttribute("success");
                        // A missing success attribute gives null, and .Length then throws. The
                        // catch below turns that into the generic error. An empty attribute leaves
                        // bSuccess false.
                        if (parsed.Length > 0)
                            rval.bSuccess = Convert.ToBoolean(parsed);

                        // HttpUtility.UrlDecode returns null for null input, so the null check
                        // below handles an absent error attribute.
                        rval.error = HttpUtility.UrlDecode(reader.GetAttribute("error"));
                        if (rval.error != null)
                        {
                            // Each HTML line break in the server message becomes a "\n\r" pair.
                            rval.error = rval.error.Replace("<br/>", "\n\r");
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Overwrites any error text already read from the reply.
                rval.error = "Error connecting to the PicMe service";
                rval.bSuccess = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return rval;
        }

        /// <summary>
        /// Asks for a fresh URL for one stored file at the requested size and returns the first url
        /// element in the reply. It returns null if there is no url element or the request fails.
        /// </summary>
        public RemoteURL GetThumbnailURL(Guid fileID, ImageSize reqSize)
        {

            string size = "";
            RemoteURL rval = null;

            // Any ImageSize not listed here, such as UNKNOWN, leaves size as the empty string,
            // which is still sent.
            switch (reqSize)
            {
                case ImageSize.THUMBNAIL:
                    size = "thumbnail";
                    break;
                case ImageSize.SCREEN:
                    size = "screen";
                    break;
                case ImageSize.ORIGINAL:
                    size = "original";
                    break;
            }

            #region Setup Params
            SortedList<string, string> list = new SortedList<string, string>(2);
            list.Add("fileID", fileID.ToString());
            list.Add("size", size);
            #endregion

            WebResponse response = null;
            Stream stream = null;

            try
            {
                response = MakeRequest("GetThumbnailURL", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement && reader.Name == "url")
                    {
                        rval = new RemoteURL();
                        string strSize = reader.GetAttribute("size");
                        // The returned size comes from the reply's single-letter code, not from
                        // reqSize.
                        rval.size = StringToImageSize(strSize);
                        string strTime = reader.GetAttribute("expires");
                        rval.expiration = DateTime.Now + TimeSpan.FromSeconds(Convert.ToDouble(strTime));
                        // Percent escapes are decoded as ASCII bytes, not with the UTF-8 default
                        // used elsewhere in this class.
                        rval.URL = HttpUtility.UrlDecode(reader.ReadString(), System.Text.Encoding.ASCII);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }
            return rval;
        }
        #endregion
        #endregion

        /// <summary>
        /// Attaches the stored user's email and password; both are null when no one is logged in.
        /// </summary>
        private WebResponse MakeRequest(string func, SortedList<string, string> args, bool encode)
        {
            string email = null;
            string password = null;
            if (_currentUser != null)
            {
                email = _currentUser.PrimaryEmail;
                password = _currentUser.Password;
            }

            return WebUtils.MakeRequest(_picMeURL, func, args, email, password, encode);
        }

        /// <summary>
        /// Always sends to the registration endpoint with null credentials, whoever is logged in.
        /// </summary>
        private WebResponse MakeRegRequest(string func, SortedList<string, string> args, bool encode)
        {
            return WebUtils.MakeRequest(_regstrationURL, func, args, null, null, encode);
        }

        /// <summary>
        /// Maps the reply's size letters back to ImageSize. Any other string, including null, gives
        /// UNKNOWN.
        /// </summary>
        private ImageSize StringToImageSize(string strSize)
        {
            switch (strSize)
            {
                case "t":
                    return ImageSize.THUMBNAIL;
                case "s":
                    return ImageSize.SCREEN;
                case "o":
                    return ImageSize.ORIGINAL;
                default:
                    return ImageSize.UNKNOWN;
            }
        }

        /// <summary>
        /// Lists files shared between contactID and the logged-in user. Files with no parent
        /// collection go into ItemsTo when the current user owns them, otherwise into ItemsFrom.
        /// Files with a parent are grouped into SharedCollections keyed by ParentID, kept
        /// separately for the two directions. It returns null on any failure, including when no
        /// user is logged in.
        /// </summary>
        public SharedItems GetFiles(Guid contactID)
        {
            SharedItems rval = new SharedItems();
            rval.ownerID = contactID;

            WebResponse response = null;
            Stream stream = null;
            try
            {
                #region Setup Params
                SortedList<string, string> list = new SortedList<string, string>(2);
                list.Add("fromID", contactID.ToString());
                // With no user logged in, _currentUser is null, and the exception here is caught,
                // so the method returns null.
                list.Add("toID", _currentUser.UID.ToString());
                #endregion

                response = MakeRequest("GetFiles", list, true);
                stream = response.GetResponseStream();

                stream = DumpStreamContents(stream, false);

                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;

                // Separate maps keep outgoing and incoming collections apart, even when both
                // directions use the same ParentID.
                SortedList<Guid, SharedCollection> tempCollectionFrom = new SortedList<Guid, SharedCollection>();
                SortedList<Guid, SharedCollection> tempCollectionTo = new SortedList<Guid, SharedCollection>();

                SharedCollectionItem file = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == "file")
                        {
                            #region Process Read File
                            // ParentID stays Guid.Empty when the parentCollection attribute was
                            // empty.
                            if (file.ParentID.Equals(Guid.Empty))
                            {
                                if (file.OwnerID == _currentUser.UID)
                                    rval.ItemsTo.Add(file);
                                else
                                    rval.ItemsFrom.Add(file);

                                // Cleared only for top-level files; the next file opening tag
                                // replaces it in either case.
                                file = null;
                            }
                            else
                            {
                                SortedList<Guid, SharedCollection> tempCollection = null;
                                if (file.OwnerID == _currentUser.UID)
                                    tempCollection = tempCollectionTo;
                                else
                                    tempCollection = tempCollectionFrom;

                                // A collection is created the first time one of its files is
                                // closed, and later files with the same ParentID join it.
                                if (!tempCollection.ContainsKey(file.ParentID))
                                {
                                    SharedCollection newCollection = new SharedCollection();
                                    newCollection.OwnerID = file.OwnerID;
                                    // Collection owners are normalized the same way as file
                                    // owners: anything other than the current user becomes
                                    // contactID.
                                    if (newCollection.OwnerID != _currentUser.UID)
                                        newCollection.OwnerID = contactID;

                                    newCollection.ItemID = file.ParentID;

                                    tempCollection.Add(file.ParentID, newCollection);
                                }

                                SharedCollection currCollection = tempCollection[file.ParentID];

                                // Links both ways: the file points to its collection and the
                                // collection lists the file.
                                file.ParentCollection = currCollection;
                                currCollection.SharedItems.Add(file);
                            }

                            #endregion
                        }
                    }
                    else
                    {
                        switch (reader.Name)
                        {
                            case "file":
                            {
                                file = new SharedCollectionItem();

                                file.OwnerID = new Guid(reader.GetAttribute("owner"));
                                // Example: current user U and contact C. A file owned by U keeps
                                // U; a file owned by C or by any third ID X is recorded as owned
                                // by C.
                                if(file.OwnerID != _currentUser.UID)
                                    file.OwnerID = contactID;
                                file.ItemID = new Guid(reader.GetAttribute("fileID"));

                                file.Caption = HttpUtility.UrlDecode(reader.GetAttribute("Caption"));

                                string strParentCollection = reader.GetAttribute("parentCollection");
                                // A missing parentCollection attribute gives null, and .Length
                                // then throws, so the whole call returns null. An empty value
                                // means the file is top-level.
                                if (strParentCollection.Length > 0)
                                    file.ParentID = new Guid(strParentCollection);

                                file.Name = HttpUtility.UrlDecode(reader.GetAttribute("filename"));
                                break;
                            }
                            // A url is added to the most recent file. A url before any file
                            // element finds file null and ends the call with null.
                            case "url":
                            {
                                RemoteURL newURL = new RemoteURL();
                                string strSize = reader.GetAttribute("size");
                                newURL.size = StringToImageSize(strSize);
                                string strTime = reader.GetAttribute("expires");
                                // Expiry is measured from the local clock at parse time. Example:
                                // expires "600" gives ten minutes from now.
                                newURL.expiration = DateTime.Now + TimeSpan.FromSeconds(Convert.ToDouble(strTime));
                                newURL.URL = HttpUtility.UrlDecode(reader.ReadString(), System.Text.Encoding.ASCII);
                                file.AddURL(newURL);
                                break;
                            }
                        }
                    }
                }

                #region Setup collections from temp lists
                // SortedList orders the collections by their ParentID Guid, not by their order in
                // the reply.
                rval.CollectionsTo = new List<SharedCollection>(tempCollectionTo.Values);
                rval.CollectionsFrom = new List<SharedCollection>(tempCollectionFrom.Values);
                #endregion
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // Null signals failure; a successful call with nothing shared returns empty lists
                // instead.
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (stream != null)
                    stream.Close();
            }

            return rval;
        }
    }
}
