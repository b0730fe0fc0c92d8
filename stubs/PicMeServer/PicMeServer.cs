// Stand-in for the PicMe photo-sharing service, the server that ContactProvider's RestService talks
// to. A small HTTP server on 127.0.0.1 that keeps accounts, contacts, groups, shared files (with their
// uploaded bytes) and print orders in memory, and serves the upload, download and icon URLs it hands
// out. Calls are POST <url>?func=Name with a form-urlencoded body (the signed-in user as
// authEmail/authPW); every reply is XML with HTTP 200. At start it writes its own addresses into the
// registry values RestService and UpdateNotifier read (HKLM Software\Valdazo\PicMe).
// Usage: mono PicMeServer.exe --port N [--user email:password:First:Last]... [--version V] [--installer FILE]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Microsoft.Win32;

namespace PicMeServer
{
    public class Server
    {
        /// <summary>
        /// Card payment is a billing service: AuthorizePrints declines every card unless a test in
        /// this process sets this to true.
        /// </summary>
        public static bool AcceptCards;
        /// <summary>Number of files an account may own.</summary>
        public static int FileLimit = 100;

        class Account { public Guid ID = Guid.NewGuid(); public string Email, Password, First, Last; public DateTime LastUpdate = DateTime.Now; public List<Guid> Contacts = new List<Guid>(); }
        class Group { public Guid ID, Owner; public string Name; public List<Guid> Members; public string[] Device; }
        class SharedFile
        {
            public Guid ID, Owner, Parent; public string Name, Caption; public bool Confirmed;
            public HashSet<Guid> To = new HashSet<Guid>(), Seen = new HashSet<Guid>();
            public Dictionary<string, byte[]> Bytes = new Dictionary<string, byte[]>();
        }
        class Product { public string ID, Name; public decimal Price; }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Sizes = { "t", "s", "o" };

        readonly object _lock = new object();
        readonly Dictionary<string, Account> _byEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Guid, Account> _accounts = new Dictionary<Guid, Account>();
        readonly Dictionary<Guid, Group> _groups = new Dictionary<Guid, Group>();
        readonly Dictionary<Guid, SharedFile> _files = new Dictionary<Guid, SharedFile>();
        readonly Dictionary<Guid, byte[]> _icons = new Dictionary<Guid, byte[]>();
        readonly Dictionary<string, decimal> _authorized = new Dictionary<string, decimal>();
        readonly List<Product> _products = new List<Product>();
        readonly List<XmlElement> _shipping;
        readonly decimal _taxRate;
        readonly string _base, _version = "0.0.0.0", _installer;
        readonly HttpListener _listener = new HttpListener();

        public Server(string[] args)
        {
            int port = 0;
            for (int i = 0; i < args.Length; i += 2)
            {
                string v = i + 1 < args.Length ? args[i + 1] : null;
                switch (v == null ? "" : args[i])
                {
                    case "--port": port = int.Parse(v, Inv); break;
                    case "--version": _version = v; break;
                    case "--installer": _installer = v; break;
                    case "--user":
                        string[] u = v.Split(new char[] { ':' }, 4);
                        if (u.Length != 4)
                            throw new ArgumentException("--user takes email:password:First:Last");
                        AddAccount(u[0], u[1], u[2], u[3]);
                        break;
                    default: throw new ArgumentException("Unknown argument " + args[i]);
                }
            }
            if (port <= 0)
                throw new ArgumentException("--port is required");

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PicMeServerProducts.xml"));
            _taxRate = Dec(doc.DocumentElement.GetAttribute("TaxRate"));
            foreach (XmlElement p in doc.SelectNodes("/Products/Product"))
                _products.Add(new Product { ID = p.GetAttribute("ID"), Name = p.GetAttribute("Name"), Price = Dec(p.GetAttribute("Price")) });
            _shipping = doc.SelectNodes("/Products/Shipping").Cast<XmlElement>().ToList();

            _base = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_base);
            _listener.Start();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Valdazo\PicMe"))
            {
                key.SetValue("devRestURL", _base + "rest");
                key.SetValue("devRegURL", _base + "reg");
                key.SetValue("updateURL", _base + "update");
            }
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start();
            Console.WriteLine("PicMeServer listening on " + _base);
        }

        static void Main(string[] args)
        {
            try
            {
                new Server(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("Usage: PicMeServer.exe --port N [--user email:password:First:Last]... [--version V] [--installer FILE]");
                Environment.Exit(1);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Listen()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(ctx); });
                }
            }
            catch (Exception) { } // the listener was closed
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                Answer(ctx);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                ctx.Response.Abort();
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            MemoryStream body = new MemoryStream();
            req.InputStream.CopyTo(body);
            string[] path = req.Url.AbsolutePath.Trim('/').Split('/');
            string func = req.QueryString["func"];
            string type = "application/octet-stream";
            byte[] reply = null;
            lock (_lock)
            {
                if (func != null)
                {
                    type = "text/xml; charset=utf-8";
                    NameValueCollection a = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body.ToArray()));
                    reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Call(func, a));
                }
                else if (path[0] == "update")
                {
                    type = "text/xml; charset=utf-8";
                    reply = Encoding.UTF8.GetBytes("<Update>" + El("Version", _version) + El("Url", _base + "PicMeSetup.exe") + "</Update>");
                }
                else if (path[0] == "PicMeSetup.exe" && _installer != null)
                    reply = File.ReadAllBytes(_installer);
                else if (path[0] == "upgrade")
                {
                    type = "text/html; charset=utf-8";
                    reply = Encoding.UTF8.GetBytes("<html><body>Upgrades are paid through a billing service, which this stand-in does not offer.</body></html>");
                }
                else if (path.Length > 1)
                    reply = Blob(req.HttpMethod == "POST", path, body.ToArray());
            }
            Console.WriteLine(req.HttpMethod + " " + req.Url.PathAndQuery + (reply == null ? " -> 404" : ""));
            ctx.Response.StatusCode = reply == null ? 404 : 200;
            ctx.Response.ContentType = type;
            if (reply != null)
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// icon/ID: POST stores a user's or group's icon, GET returns it. file/ID/t|s|o: POST stores one
        /// size of a shared file until its upload is confirmed, GET returns it.
        /// </summary>
        byte[] Blob(bool post, string[] path, byte[] body)
        {
            Guid id;
            SharedFile f;
            byte[] b = null;
            if (!Guid.TryParse(path[1], out id))
                return null;
            if (path[0] == "icon" && (_accounts.ContainsKey(id) || _groups.ContainsKey(id)))
            {
                if (!post)
                    return _icons.TryGetValue(id, out b) ? b : null;
                _icons[id] = body;
                return new byte[0];
            }
            if (path[0] == "file" && path.Length == 3 && Sizes.Contains(path[2]) && _files.TryGetValue(id, out f))
            {
                if (!post)
                    return f.Bytes.TryGetValue(path[2], out b) ? b : null;
                if (!f.Confirmed)
                {
                    f.Bytes[path[2]] = body;
                    return new byte[0];
                }
            }
            return null;
        }

        string Call(string func, NameValueCollection a)
        {
            if (func == "GetPrintTotals" || func == "AuthorizePrints" || func == "CompleteOrder")
            {
                try
                {
                    return "<RegistrationResult>" + Order(func, a) + "</RegistrationResult>";
                }
                catch (Exception e)
                {
                    return "<RegistrationResult>" + El("error", e.Message) + "</RegistrationResult>";
                }
            }
            if (func == "CreateAccount")
                return "<PicMe>" + CreateAccount(a) + "</PicMe>";

            Account me = func == "Login" ? Find(a["email"], a["pw"]) : Find(a["authEmail"], a["authPW"]);
            if (me == null)
                return "<PicMe><Authentication status=\"false\" error=\"Wrong email or password.\"/>" + El("error", "Not signed in.") + "</PicMe>";
            string auth = "<Authentication status=\"true\"/>";
            try
            {
                return "<PicMe>" + auth + Reply(func, a, me) + "</PicMe>";
            }
            catch (Exception e)
            {
                return "<PicMe>" + auth + El("error", e.Message) + "</PicMe>";
            }
        }

        string Reply(string func, NameValueCollection a, Account me)
        {
            StringBuilder s = new StringBuilder();
            Group g;
            SharedFile f;
            switch (func)
            {
                case "Login":
                    s.Append(El("UserID", me.ID) + El("FirstName", U(me.First)) + El("LastName", U(me.Last)) + Icon(me.ID));
                    s.Append(El("LastUpdate", Date(me.LastUpdate)) + El("AccountType", 0) + "<Contacts>");
                    foreach (Guid c in me.Contacts)
                        s.Append(Contact(_accounts[c], me));
                    s.Append("</Contacts><Groups>");
                    foreach (Group mine in _groups.Values.Where(x => x.Owner == me.ID))
                        s.Append("<Group>" + El("GroupName", U(mine.Name)) + El("GroupID", mine.ID) + El("NewContent", "false") + Icon(mine.ID) + Members(mine, me) + Device(mine) + "</Group>");
                    s.Append("</Groups><PrintProducts>");
                    foreach (Product p in _products)
                        s.Append("<PrintProduct" + A("ProductID", p.ID) + A("Name", p.Name) + A("Price", p.Price.ToString(Inv)) + "/>");
                    return s.Append("</PrintProducts>").ToString();

                case "AddContact":
                    Account added = Invite(a["contactEmail"], a["firstName"]);
                    if (added == me)
                        throw new Exception("You cannot add yourself as a contact.");
                    if (!me.Contacts.Contains(added.ID))
                        me.Contacts.Add(added.ID);
                    if (!added.Contacts.Contains(me.ID))
                        added.Contacts.Add(me.ID);
                    return El("FirstName", U(added.First)) + El("LastName", U(added.Last)) + El("Email", added.Email) + El("UserID", added.ID) + El("LastUpdate", Date(added.LastUpdate));

                case "DeleteContact":
                    return El("DeleteContactResult", me.Contacts.Remove(G(a["contactID"])) ? "true" : "false");

                case "DeleteGroup":
                    bool deleted = _groups.TryGetValue(G(a["groupID"]), out g) && g.Owner == me.ID && _groups.Remove(g.ID);
                    return El("DeleteGroupResult", deleted ? "true" : "false");

                case "UpdateGroup":
                    // An unknown or missing groupID creates the group.
                    Guid groupID = a["groupID"] == null ? Guid.NewGuid() : G(a["groupID"]);
                    if (_groups.TryGetValue(groupID, out g) && g.Owner != me.ID)
                        throw new Exception("Only the owner can change this group.");
                    List<Guid> members = List(a["contactIDs"]).Select(G).Where(_accounts.ContainsKey).ToList();
                    members.AddRange(List(a["contactEmails"]).Select(e => Invite(e, null).ID));
                    if (g == null)
                        _groups.Add(groupID, g = new Group { ID = groupID, Owner = me.ID });
                    g.Name = a["groupName"] ?? "";
                    g.Members = members.Distinct().ToList();
                    if (a["deviceSN"] != null)
                        g.Device = new string[] { g.Device != null ? g.Device[0] : Guid.NewGuid().ToString(), a["deviceSN"], a["deviceHeight"], a["deviceWidth"], a["devicePartnerID"] };
                    // GroupName is read back as sent here, not URL-decoded.
                    return El("GroupName", g.Name) + El("GroupID", g.ID) + El("GroupOwnerID", g.Owner) + Members(g, me) + Device(g);

                case "SetUserIcon":
                    Guid iconID = me.ID;
                    if (a["groupID"] != null && !(_groups.TryGetValue(iconID = G(a["groupID"]), out g) && g.Owner == me.ID))
                        throw new Exception("Unknown group.");
                    if (iconID == me.ID)
                        me.LastUpdate = DateTime.Now;
                    return El("IconURL", U(_base + "icon/" + iconID)) + El("LastUpdate", Date(DateTime.Now));

                case "GetAccountInfo":
                    return "<AccountInfo" + A("UserID", me.ID) + A("FirstName", U(me.First)) + A("LastName", U(me.Last)) + A("AccountType", 0)
                        + A("AccountDescription", "Basic") + A("FileLimit", FileLimit) + A("FilesShared", Owned(me)) + A("Email", me.Email)
                        + A("UpgradeURL", U(_base + "upgrade")) + A("ShareQuality", "Original") + "/>";

                case "ShareFiles":
                    XmlDocument d = new XmlDocument();
                    d.LoadXml(a["data"]);
                    Guid[] to = d.SelectNodes("/ShareFiles/Contacts/ContactID").Cast<XmlNode>().Select(n => G(n.InnerText)).ToArray();
                    foreach (XmlElement x in d.SelectNodes("/ShareFiles/Files/file"))
                    {
                        Guid fileID = G(x.GetAttribute("FileID"));
                        if (!_files.TryGetValue(fileID, out f))
                        {
                            if (Owned(me) >= FileLimit)
                            {
                                s.Append(El("info", "The file limit of this account is reached."));
                                continue;
                            }
                            string parent = x.GetAttribute("ParentCollection");
                            _files.Add(fileID, f = new SharedFile { ID = fileID, Owner = me.ID, Name = x.GetAttribute("OriginalFilename") });
                            f.Parent = parent.Length > 0 ? G(parent) : Guid.Empty;
                            f.Caption = x.HasAttribute("Caption") ? HttpUtility.UrlDecode(x.GetAttribute("Caption")) : null;
                        }
                        else if (f.Owner != me.ID && !Sees(me.ID, f))
                            throw new Exception("This file is not shared with you.");
                        f.To.UnionWith(to);
                        s.Append("<file" + A("FileID", f.ID) + ">");
                        // A file whose upload was confirmed is not uploaded again.
                        if (!f.Confirmed)
                            foreach (string z in Sizes)
                                s.Append("<url" + A("size", z) + ">" + E(U(FileURL(f, z))) + "</url>");
                        s.Append("</file>");
                    }
                    return s.ToString();

                case "ConfirmUpload":
                    bool confirmed = _files.TryGetValue(G(a["fileID"]), out f) && (f.Owner == me.ID || Sees(me.ID, f)) && f.Bytes.Count > 0;
                    if (confirmed)
                        f.Confirmed = true;
                    return El("ConfirmUploadResult", confirmed ? "true" : "false");

                case "UnshareFiles":
                    // Ends the share between the signed-in user and each user, in whichever direction it went.
                    Guid[] users = List(a["users"]).Select(G).ToArray();
                    foreach (string id in List(a["files"]))
                    {
                        if (!_files.TryGetValue(G(id), out f))
                            throw new Exception("Unknown file " + id);
                        foreach (Guid u in users)
                        {
                            if (f.Owner == me.ID)
                                f.To.Remove(u);
                            else if (f.Owner == u)
                                f.To.Remove(me.ID);
                        }
                    }
                    return El("UnshareFilesResult", "true");

                case "GetFiles":
                    // Files the signed-in user shared with fromID, and files fromID shared with the user.
                    Guid from = G(a["fromID"]);
                    if (G(a["toID"]) != me.ID)
                        throw new Exception("Files are listed only for the signed-in user.");
                    foreach (SharedFile file in _files.Values)
                    {
                        if (!file.Confirmed || !(file.Owner == me.ID && file.To.Contains(from) || file.Owner == from && Sees(me.ID, file)))
                            continue;
                        if (file.Owner == from)
                            file.Seen.Add(me.ID);
                        s.Append("<file" + A("owner", file.Owner) + A("fileID", file.ID) + A("parentCollection", file.Parent == Guid.Empty ? "" : file.Parent.ToString())
                            + A("filename", U(file.Name)) + (file.Caption != null ? A("Caption", U(file.Caption)) : "") + ">");
                        foreach (string z in Sizes.Where(file.Bytes.ContainsKey))
                            s.Append("<url" + A("size", z) + A("expires", 3600) + ">" + E(U(FileURL(file, z))) + "</url>");
                        s.Append("</file>");
                    }
                    return s.ToString();

                case "GetThumbnailURL":
                    // size is thumbnail, screen or original; the URL is for the size of the same initial.
                    string size = (a["size"] ?? "").Length > 0 ? a["size"].Substring(0, 1) : "";
                    if (!_files.TryGetValue(G(a["fileID"]), out f) || !(f.Owner == me.ID || Sees(me.ID, f)) || !f.Bytes.ContainsKey(size))
                        throw new Exception("No such file or size.");
                    return "<url" + A("size", size) + A("expires", 3600) + ">" + E(U(FileURL(f, size))) + "</url>";
            }
            throw new Exception("Unknown function " + func);
        }

        string CreateAccount(NameValueCollection a)
        {
            string email = (a["email"] ?? "").Trim();
            string error = null;
            Account acc;
            if (email.IndexOf('@') < 1)
                error = "Please enter a valid email address.";
            else if (string.IsNullOrEmpty(a["pw"]))
                error = "Please choose a password.";
            else if (a["pw"] != a["pw2"])
                error = "The passwords do not match.";
            else if (_byEmail.TryGetValue(email, out acc) && acc.Password != null)
                error = "An account with this email address already exists.";
            else
            {
                // Someone invited by email before signing up takes over that account and its shares.
                if (acc == null)
                    acc = AddAccount(email, null, "", "");
                acc.Password = a["pw"];
                acc.First = a["firstName"] ?? "";
                acc.Last = a["lastName"] ?? "";
            }
            return "<CreateAccountResult" + A("success", error == null ? "true" : "false") + A("error", U(error ?? "")) + "/>";
        }

        /// <summary>
        /// Prices an order from the product prices, the shipping options and the tax rate. Returns one
        /// Option per shipping option, or only the one the order names, and the first one's total.
        /// </summary>
        string Options(string order, out decimal total)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(order);
            decimal subtotal = 0;
            int count = 0;
            foreach (XmlElement item in d.SelectNodes("/Order/OrderItems/OrderItem"))
            {
                Product p = _products.Find(x => x.ID == item.GetAttribute("ProductID"));
                if (p == null)
                    throw new Exception("Unknown product " + item.GetAttribute("ProductID"));
                int n = int.Parse(item.GetAttribute("Quantity"), Inv);
                subtotal += p.Price * n;
                count += n;
            }
            if (count <= 0)
                throw new Exception("The order has no prints.");
            XmlNode wanted = d.SelectSingleNode("/Order/ShippingOption");
            decimal tax = Math.Round(subtotal * _taxRate, 2);
            string s = "";
            total = -1;
            foreach (XmlElement o in _shipping.Where(o => wanted == null || wanted.InnerText == o.GetAttribute("Code")))
            {
                decimal shipping = Dec(o.GetAttribute("Base")) + Dec(o.GetAttribute("PerItem")) * count;
                if (total < 0)
                    total = subtotal + shipping + tax;
                s += "<Option" + A("type", o.GetAttribute("Code")) + A("shipping", shipping.ToString("0.00", Inv)) + A("tax", tax.ToString("0.00", Inv))
                    + A("total", (subtotal + shipping + tax).ToString("0.00", Inv)) + "/>";
            }
            if (total < 0)
                throw new Exception("Unknown shipping option.");
            return s;
        }

        string Order(string func, NameValueCollection a)
        {
            decimal total;
            if (func == "GetPrintTotals")
                return "<PricingOptions>" + Options(a["data"], out total) + "</PricingOptions>";
            if (func == "AuthorizePrints")
            {
                Options(a["data"], out total);
                if (!AcceptCards)
                    throw new Exception("The card was declined.");
                string tx = Guid.NewGuid().ToString();
                _authorized.Add(tx, total);
                return El("TransactionID", tx);
            }
            decimal authorized;
            string id = a["transactionID"] ?? "";
            if (!_authorized.TryGetValue(id, out authorized))
                throw new Exception("Unknown or already completed transaction.");
            Options(a["order"], out total);
            if (total != authorized)
                throw new Exception("The order differs from the authorized one.");
            _authorized.Remove(id);
            return El("Receipt", "PicMe print order " + id + ", total $" + total.ToString("0.00", Inv) + ". Thank you for your order.");
        }

        Account AddAccount(string email, string pw, string first, string last)
        {
            Account acc = new Account { Email = email, Password = pw, First = first, Last = last };
            _byEmail.Add(email, acc);
            _accounts.Add(acc.ID, acc);
            return acc;
        }

        Account Find(string email, string pw)
        {
            Account acc;
            return email != null && _byEmail.TryGetValue(email, out acc) && acc.Password != null && acc.Password == pw ? acc : null;
        }

        /// <summary>The account of an email address; an unknown address gets an account that cannot sign in yet.</summary>
        Account Invite(string email, string firstName)
        {
            Account acc;
            email = (email ?? "").Trim();
            if (email.IndexOf('@') < 1)
                throw new Exception("Please enter a valid email address.");
            if (!_byEmail.TryGetValue(email, out acc))
                acc = AddAccount(email, null, string.IsNullOrEmpty(firstName) ? email : firstName, "");
            return acc;
        }

        /// <summary>Whether a file is shared with the user, directly or through a group.</summary>
        bool Sees(Guid user, SharedFile f)
        {
            Group g;
            return f.To.Contains(user) || f.To.Any(t => _groups.TryGetValue(t, out g) && g.Members.Contains(user));
        }

        int Owned(Account me)
        {
            return _files.Values.Count(f => f.Owner == me.ID);
        }

        string Contact(Account c, Account me)
        {
            bool newContent = _files.Values.Any(f => f.Confirmed && f.Owner == c.ID && !f.Seen.Contains(me.ID) && Sees(me.ID, f));
            return "<Contact>" + El("FirstName", U(c.First)) + El("LastName", U(c.Last)) + El("Email", c.Email) + El("UserID", c.ID)
                + El("LastUpdate", Date(c.LastUpdate)) + Icon(c.ID) + El("NewContent", newContent ? "true" : "false") + "</Contact>";
        }

        string Members(Group g, Account me)
        {
            return "<Contacts>" + string.Concat(g.Members.Select(m => Contact(_accounts[m], me))) + "</Contacts>";
        }

        static string Device(Group g)
        {
            if (g.Device == null)
                return "";
            return "<Device" + A("DeviceID", g.Device[0]) + A("SN", g.Device[1]) + A("DisplayHeight", g.Device[2]) + A("DisplayWidth", g.Device[3]) + A("PartnerID", g.Device[4]) + "/>";
        }

        string Icon(Guid id)
        {
            return _icons.ContainsKey(id) ? El("IconURL", U(_base + "icon/" + id)) : "";
        }

        string FileURL(SharedFile f, string size)
        {
            return _base + "file/" + f.ID + "/" + size;
        }

        static IEnumerable<string> List(string s)
        {
            return (s ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static Guid G(string s) { return new Guid(s); }
        static decimal Dec(string s) { return decimal.Parse(s, Inv); }
        static string Date(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss", Inv); }
        static string U(string s) { return HttpUtility.UrlEncode(s ?? ""); }
        static string E(string s) { return SecurityElement.Escape(s ?? ""); }
        static string El(string name, object value) { return "<" + name + ">" + E(Convert.ToString(value, Inv)) + "</" + name + ">"; }
        static string A(string name, object value) { return " " + name + "=\"" + E(Convert.ToString(value, Inv)) + "\""; }
    }
}
