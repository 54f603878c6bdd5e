/*
 * Checks the domain model types one behaviour per fact, using only objects each fact builds
 * itself. Most facts assert on results computed in memory. The serialization checks round-trip
 * through a stream, a Base64 string or XML text and compare the set indexes that come back. The
 * mail fact alone uses a socket: a small SMTP sink on a loopback listener runs on a worker task
 * while the messages are sent, and its transcript is checked once the sink has answered both
 * sessions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Rentara.Domain;
using Xunit;

namespace Setup.Tests
{
	// The Rentara.Domain models.
	public class LibraryModelTests
	{
		/// <summary>
		/// Builds a vector with just the given indexes set, writing true through the indexer; the
		/// default vector takes an index such as 70 without a size being declared.
		/// </summary>
		static NBBitVector Bits(params int[] set)
		{
			var v = new NBBitVector();
			foreach (var i in set) v[i] = true;
			return v;
		}

		[Fact]
		public void BitVectorSetsAndSerialization()
		{
			var a = Bits(1, 70);
			var b = Bits(1, 5);
			// Worked example: {1,70} ∪ {1,5} = {1,5,70}, ∩ = {1}, and the symmetric difference
			// drops the shared 1 to give {5,70}; GetIntArray lists indexes in ascending order.
			Assert.Equal(new[] { 1, 5, 70 }, a.Union(b).GetIntArray());
			Assert.Equal(new[] { 1 }, a.Intersection(b).GetIntArray());
			Assert.Equal(new[] { 5, 70 }, a.SymmetricDifference(b).GetIntArray());
			// AtLeastOne with a vector is true because 1 is shared, the range 60..80 holds 70, and
			// neither 2 nor 3 is set.
			Assert.True(a.AtLeastOne(b) && a.AtLeastOneInRange(60, 80) && !a.AtLeastOne(2, 3));
			// Indexes on either side of 63 and 64 must all be counted, giving 3.
			Assert.Equal(3, Bits(0, 63, 64).GetSetBitCount());
			// LoadFromBase64String returns the loaded vector, so the round trip chains into
			// GetIntArray.
			Assert.Equal(new[] { 1, 70 }, new NBBitVector().LoadFromBase64String(a.GetBase64String()).GetIntArray());

			// An enable-all vector: union with it still reports index 65, beyond what it holds,
			// and intersection keeps the other vector's bits except those cleared here.
			var all = new NBBitVector(true);
			Assert.True(all.Union(Bits(70))[65]);	// beyond the shorter enable-all vector's words
			all[3] = false;
			// With 3 cleared, {3,5,70} ∩ (all but 3) = {5,70}.
			Assert.Equal(new[] { 5, 70 }, all.Intersection(Bits(3, 5, 70)).GetIntArray());

			var ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, a);
			// The stream must be rewound before deserializing, or the formatter starts reading at
			// the end.
			ms.Position = 0;
			Assert.Equal(new[] { 1, 70 }, ((NBBitVector)new BinaryFormatter().Deserialize(ms)).GetIntArray());

			// The XML form writes each set index as an Int32 element, which the Contains check
			// relies on.
			var xs = new XmlSerializer(typeof(NBBitVector));
			var sw = new StringWriter();
			xs.Serialize(sw, a);
			Assert.Contains("<Int32>70</Int32>", sw.ToString());
			Assert.Equal(new[] { 1, 70 }, ((NBBitVector)xs.Deserialize(new StringReader(sw.ToString()))).GetIntArray());
			sw = new StringWriter();
			xs.Serialize(sw, new NBBitVector(true));	// all enabled: no Int32 elements are written
			// Although no index was written, the enable-all state survives the round trip and
			// index 5 reads back true.
			Assert.True(((NBBitVector)xs.Deserialize(new StringReader(sw.ToString())))[5]);
		}

		[Fact]
		public void LicenseTypeLevelAndExpiry()
		{
			// A demo license started 30 days ago is still valid and not expired; Application shows
			// a one-letter name padded with a dash, and below a three-letter name is cut to two
			// characters.
			var demo = new NBLicense("X", DateTime.Today.AddDays(-30), 2, 1, 0x31, 0);
			Assert.True(demo.IsValid && !demo.Expired);
			Assert.Equal(NBLicenseType.Demo30Days, demo.Type);
			Assert.Equal((NBLicenseLevel)3, demo.Level);
			Assert.Equal("X-", demo.Application);

			// With these arguments six days back is already expired, and an expired license is not
			// valid.
			var old = new NBLicense("NBX", DateTime.Today.AddDays(-6), 1, 0, 0x02, 0);
			Assert.True(old.Expired);
			Assert.False(old.IsValid);
			Assert.Equal("NB", old.Application);

			// A registered license with an old start date stays valid and unexpired, and reports
			// the Freeware level.
			var reg = new NBLicense("NB", new DateTime(2001, 1, 1), 1, 0, 0x04, 0);
			Assert.True(reg.IsValid && !reg.Expired && reg.Type == NBLicenseType.Registered && reg.Level == NBLicenseLevel.Freeware);
			// Changing only the flag argument from 0x04 to 0x05 makes the license invalid; a
			// default-constructed license is invalid too.
			Assert.False(new NBLicense("NB", DateTime.Today, 1, 0, 0x05, 0).IsValid);
			Assert.False(new NBLicense().IsValid);
		}

		[Fact]
		public void MultilingualTextFallsBackToEnglish()
		{
			// Language keys ignore case and surrounding spaces, so EN, de and " DE " hit the same
			// entries; an unknown language gives the English text, Preferred returns the first
			// listed language that has a value, and reassigning de replaces its text, so Count
			// stays 2.
			var text = new NBMultilingual();
			text["EN"] = "Hello";
			text["de"] = "Hallo";
			Assert.Equal("Hallo", text[" DE "]);
			Assert.Equal("Hello", text["fr"]);
			Assert.Equal("Hallo", text.Preferred("fr", "de"));
			text["de"] = "Guten Tag";
			Assert.Equal("Guten Tag", text["de"]);
			Assert.Equal(2, text.Localization.Count);
		}

		/// <summary>
		/// The attributes drive GetErrors: a required property must be non-empty and a directory
		/// property must name an existing folder.
		/// </summary>
		public class Settings : NBSettingsBase<Settings>
		{
			[NBRequiredSetting] public string ServerName { get; set; }
			[NBDirectorySetting] public string DataFolder { get; set; }
		}

		[Fact]
		public void SettingsErrorsForRequiredAndDirectory()
		{
			// ServerName stays null and DataFolder names a missing folder, so both rules report,
			// in the exact HTML fragments and placeholder text asserted below.
			var s = new Settings { DataFolder = "/no/such/folder" };
			var errors = s.GetErrors();
			Assert.Contains("<li><div><b>ServerName</b> is missing or empty</div></li>", errors);
			Assert.Contains("<li><b>DataFolder</b> (/no/such/folder) does not exist</li>", errors);
			Assert.Contains("[Enter Settings Value Here]", errors);
			// Once both rules are met, with the temp folder as the directory, IsValid turns true.
			s.ServerName = "db";
			s.DataFolder = Path.GetTempPath();
			Assert.True(s.IsValid);
		}

		/// <summary>
		/// A and B share Id and Name, but Code is a string in A and an int in B, and Only in A is
		/// read-only.
		/// </summary>
		public class A { public int Id { get; set; } public string Name { get; set; } public string Code { get; set; } public string Only { get { return "a"; } } }
		public class B { public int Id { get; set; } public string Name { get; set; } public int Code { get; set; } }

		[Fact]
		public void SerializerAndPropertyCopies()
		{
			var a = new A { Id = 4, Name = "four", Code = "x" };
			// CopyObj fills the given B and returns it; Code's types differ, so B keeps its 9.
			var b = RentaraSerializer.CopyObj(a, new B { Code = 9 });
			Assert.Equal(new object[] { 4, "four", 9 }, new object[] { b.Id, b.Name, b.Code }); // mismatched type is skipped
			// Clone returns a separate instance with the same values, and the XML round trip keeps
			// Name.
			var clone = RentaraSerializer.Clone(a);
			Assert.Equal("four", RentaraSerializer.FromXml<A>(RentaraSerializer.ToXmlString(a)).Name);
			Assert.NotSame(a, clone);
			Assert.Equal("x", clone.Code);

			var copy = new A();
			// Between two objects of the same type, Id, Name and Code are all copied.
			PropertyHandler.CopyProperties(a, copy);
			Assert.Equal(new object[] { 4, "four", "x" }, new object[] { copy.Id, copy.Name, copy.Code });
		}

		[Fact]
		public void UserRolesGroupsAttributesAndXml()
		{
			// The user gets Manage only through the Admins group and Read directly; IsInRole
			// accepts a name or an id, and an unheld role is false.
			var admins = new NBUserGroup { Id = 2, Name = "Admins" };
			admins.Roles.Add(new NBRole(7, "Manage", ""));
			var user = new NBUser(5) { FirstName = "Ann", LastName = "Lee", LoginName = "ann" };
			user.Email = "ann@example.test";
			user.Roles.Add(new NBRole(3, "Read", ""));
			user.UserGroups.Add(admins);
			user.Attributes.Add(new NBAttribute(1, AttributeType.USER, "Phone", "", 1) { Value = "123" });
			var choices = new[] { "Red", "Blue" };
			var control = new AttributeControl { Control = new DropDownList(), ValueProperty = "DataSource" };
			control.Value = choices;	// no conversion to the property's type: the value is set as it is
			Assert.Same(choices, ((DropDownList)control.Control).DataSource);
			Assert.True(user.IsInRole("Manage") && user.IsInRole(3) && user.IsInGroup("Admins") && !user.IsInRole("Write"));
			// The lowercase name "phone" still updates Phone, and an unknown attribute returns the
			// given default.
			user.SetAttribute("phone", "456");
			Assert.Equal("456", user.GetAttribute("Phone"));
			Assert.Equal("none", user.GetAttribute("Fax", "none"));

			// Each XML style has its own layout: Collection nests attributes under
			// user/attributes, Flat adds a DisplayName made of first and last name, and the
			// default has an NBUser root with Email.
			Assert.Equal("456", user.ToXML(NBUser.XMLUserAttributeStyle.Collection).SelectSingleNode("user/attributes/Phone").InnerText);
			Assert.Equal("Ann Lee", user.ToXML(NBUser.XMLUserAttributeStyle.Flat).SelectSingleNode("user/DisplayName").InnerText);
			Assert.Equal("ann@example.test", user.ToXML().SelectSingleNode("NBUser/Email").InnerText);

			// RebuildLoginName appends a number and counts it up on each call: ann becomes ann1,
			// then ann2.
			Assert.Equal("ann1", user.RebuildLoginName());
			Assert.Equal("ann2", user.RebuildLoginName());
			user.LoginName = "r2d2";
			Assert.Equal("r2d3", user.RebuildLoginName()); // only the trailing number counts up
		}

		[Fact]
		public void UserGroupAndSiteMapTrees()
		{
			// ParentId -1 marks the top group; BuildTree links each group under its parent and
			// keeps list order among siblings, so Staff comes before Guests.
			var groups = new NBUserGroupList
			{
				new NBUserGroup(0, "All", "") { ParentId = -1 }, new NBUserGroup(1, "Staff", "") { ParentId = 0 },
				new NBUserGroup(2, "Admins", "") { ParentId = 1 }, new NBUserGroup(3, "Guests", "") { ParentId = 0 }
			};
			groups.BuildTree();
			Assert.Equal(new[] { "Staff", "Guests" }, groups.Root.Children.Select(g => g.Name));
			// DisplayName2 joins the names from the top group down with slashes.
			Assert.Equal("All/Staff/Admins", groups.Root.Children.GetGroup(2).DisplayName2);
			// GetAllGroups counts the top group itself plus its three descendants.
			Assert.Equal(4, groups.Root.GetAllGroups().Count);
			// Moving Admins under Guests changes its path and leaves Staff with no children.
			groups.MoveUserGroup(2, 3);
			groups.MoveUserGroup(2, 99);	// no such destination: stays
			Assert.Equal("All/Guests/Admins", groups.GetUserGroup(2).DisplayName2);
			Assert.Empty(groups.GetUserGroup(1).Children);
			groups.Root.Move(1);	// the top group has nothing beside it

			// The nodes come as a flat list with parent ids; Convert makes node 10, whose parent 0
			// is not in the list, the root and hangs the others by parent in list order, so 12
			// ends up under 11.
			var provider = new XmlSiteMapProvider();
			var nodes = new NBSiteMapNodeList();
			foreach (var (id, parent) in new[] { (10, 0), (11, 10), (12, 11), (13, 10) })
				nodes.Add(new NBSiteMapNode(provider, id.ToString()) { ParentId = parent, ChildNodes = new SiteMapNodeCollection() });
			nodes.Convert();
			Assert.Equal(10, nodes.RootNode.PageId);
			Assert.Equal(new[] { 11, 13 }, nodes.RootNode.ChildNodes.Cast<NBSiteMapNode>().Select(n => n.PageId));
			Assert.Equal(12, ((NBSiteMapNode)nodes.RootNode.ChildNodes[0].ChildNodes[0]).PageId);
			// UrlWithInfo joins pageId and versionId with & because the file name already carries
			// a query.
			Assert.Equal("page.aspx?lang=en&pageId=10&versionId=0", new NBSiteMapNode(provider, "10") { FileName = "page.aspx?lang=en" }.UrlWithInfo);
		}

		/// <summary>
		/// Id and Data are properties but Name is a field, so the map must handle both kinds of
		/// member.
		/// </summary>
		public class Row { public int Id { get; set; } public byte[] Data { get; set; } public string Name; }

		[Fact]
		public void DbObjectMapFlagsAndExpressions()
		{
			var row = new Row { Id = 3, Name = "n" };
			// Each Add binds a column name either to a member expression on the row or to a fixed
			// value; flags given as named arguments and as NBDbObjectMapFlags show up on the same
			// properties.
			var map = new NBDbObjectMap<Row>(row);
			map.Add("id", r => r.Id, isKey: true, incOnInsert: true);
			map.Add("name", r => r.Name, NBDbObjectMapFlags.OnlyOnInsert | NBDbObjectMapFlags.AutoIncreaseWithoutWhere);
			map.Add("data", r => r.Data, NBDbObjectMapFlags.None);
			map.Add("stamp", (object)"now", NBDbObjectMapFlags.Key);
			var f = map.ToDictionary(m => m.DbFieldName);
			Assert.True(f["id"].IsKey && f["id"].AutoIncreaseOnInsert && !f["id"].OnlyOnInsert);
			Assert.True(f["name"].OnlyOnInsert && f["name"].AutoIncreaseWithoutWhere && !f["name"].IsKey);
			// Value reads the live row through the expression, and writing it sets the row's
			// member, as the row checks show.
			Assert.Equal(3, f["id"].Value);
			f["id"].Value = 8;
			f["name"].Value = "m";
			Assert.Equal(new object[] { 8, "m" }, new object[] { row.Id, row.Name });
			Assert.Equal("now", f["stamp"].Value);
			// GetNonNullValue turns the null byte array into an empty one.
			Assert.Equal(new byte[0], f["data"].GetNonNullValue());
			// A fixed value cannot be marked AutoIncrease; Assert.Throws matches the exact type,
			// so Add must throw plain Exception.
			Assert.Throws<Exception>(() => map.Add("x", (object)5, NBDbObjectMapFlags.AutoIncrease));
		}

		[Fact]
		public void RoleAndResourceTableLists()
		{
			var roles = new NBRoleList { new NBRole(1, "Read", ""), new NBRole(2, "Write", "") };
			// HasRole takes a name or an id; id 3 is absent, so it is false.
			Assert.True(roles.HasRole("Write") && roles.ContainsRole(1) && !roles.HasRole(3));
			Assert.Equal(2, roles.GetRole("Write").Id);

			var tables = new NBResourceTableList
			{
				new NBResourceTable { Id = 1, TableName = "Texts", IsEditable = true }, new NBResourceTable { Id = 2, TableName = "TEXTS" },
				new NBResourceTable { Id = 3, TableName = "Menus", IsEditable = true }
			};
			// UniqueTables drops table 2, whose name differs from table 1's only in case; Editable
			// keeps the flagged tables, and FilterByTableName matches both spellings.
			Assert.Equal(new[] { 1, 3 }, tables.UniqueTables.Select(t => t.Id));
			Assert.Equal(new[] { 1, 3 }, tables.Editable.Select(t => t.Id));
			Assert.Equal(new[] { 1, 2 }, tables.FilterByTableName("texts").Select(t => t.Id));
			Assert.Equal("Menus", tables.Find(3).TableName);
		}

		[Fact]
		public async Task MailMessagesReachSmtpServer()
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint when the
			// mail's port is set.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var received = Task.Run(() =>
			{
				var all = new StringBuilder();
				// Serves exactly two sessions. Each gets a greeting, every command is logged and
				// answered 250, DATA content is logged until the lone dot, and QUIT ends the
				// session.
				for (int n = 0; n < 2; n++)
					using (var client = listener.AcceptTcpClient())
					using (var stream = client.GetStream())
					{
						var reader = new StreamReader(stream);
						// SMTP needs CRLF line ends and each reply sent at once, or the client
						// keeps waiting.
						var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
						writer.WriteLine("220 sink");
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							all.AppendLine(line);
							if (line.StartsWith("DATA")) { writer.WriteLine("354 go"); while ((line = reader.ReadLine()) != "." && line != null) all.AppendLine(line); writer.WriteLine("250 ok"); }
							else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
							else writer.WriteLine("250 ok");
						}
					}
				return all.ToString();
			});
			// Only the first user has an address; ExtraAddresses adds another recipient.
			var users = new NBUserList { new NBUser(1) { FirstName = "Ann" }, new NBUser(2) { FirstName = "Bo" } };
			users[0].Email = "ann@example.test";
			var mail = new NBMailMessage(users, "setup@example.test", "Installed", "Version 2 is ready", "127.0.0.1");
			mail.SmtpProvider.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			mail.ExtraAddresses = "ops@example.test";
			// SendMessages returns 2, and the sink accepts exactly two sessions.
			Assert.Equal(2, mail.SendMessages());
			// Waits up to 20 seconds; WhenAny returns the sink's task only if it finished first,
			// so a hung sink fails here rather than blocking.
			Assert.Same(received, await Task.WhenAny(received, Task.Delay(20000)));
			// The listener is stopped only after the sink has finished, so it does not cut off a
			// session.
			listener.Stop();
			var log = await received;
			Assert.Contains("RCPT TO:<ann@example.test>", log);
			Assert.Contains("RCPT TO:<ops@example.test>", log);
			Assert.Contains("Subject: Installed", log);
			Assert.Contains("Version 2 is ready", log);
		}
	}
}
