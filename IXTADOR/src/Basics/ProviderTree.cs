/*
 * Holds a catalogue of payment providers as a flat list in which each Provider points to its
 * parent through parentId, with groups marked by isDir, and converts that list to and from a
 * nested XML form. ReadXml rebuilds the list by walking nested prvgrp, prv and prvpin elements in
 * ParseProviders, then attaching the prvfgrp field groups in ParseFields. WriteXml rebuilds the
 * nesting from parentId links through PopulateProvider. As an IProtocol, the same instance also
 * fetches the catalogue, or a list of contact banks, over HTTPConnection. The Get methods store
 * the request kind and its parameters in fields, and CreateRequest, ReadResponse and HandleResult
 * later read them from there.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using IXTADOR.Core;
using IXTADOR.Net;
using System.Collections.Generic;

namespace IXTADOR.Basics
{
    /// <summary>
    /// Дерево провайдеров
    /// </summary>
    public class ProviderTree : ICollection, IEnumerable, IXmlStorable, IXmlSerializable, IProtocol
    {
        /// <summary>
        /// Result code from the last parsed document: 0 means success, -1 means the result-code
        /// text could not be parsed, and other values come from the server. It is not reset between
        /// reads.
        /// </summary>
        private int resCode;
        /// <summary>
        /// Providers and groups in insertion order; parent-child links live only in each Provider's
        /// parentId, not in the shape of this list.
        /// </summary>
        private ArrayList elems;
        /// <summary>
        /// Field groups from the last ParseFields run, looked up by id through GetFieldGroup.
        /// </summary>
        private FieldGroupList fieldList = new FieldGroupList();
        /// <summary>
        /// Chooses the Full value sent with a provider request: true sends 1, false sends 2.
        /// </summary>
        private bool regionShared = true;
        private Provider defSender;
        /// <summary>
        /// Kind of the request in progress; CreateRequest, ReadResponse, HandleResult and
        /// ActionTextHeader all branch on it.
        /// </summary>
        private RequestType reqType;
        private string bankLevel, bankFilter;
        /// <summary>
        /// List owned by the caller of GetContactBanks; ReadResponse clears it and fills it in
        /// place.
        /// </summary>
        private List<ContactBankItem> bankItems;
        /// <summary>
        /// Callback stored with each request and invoked by HandleResult when the result arrives.
        /// </summary>
        private ProtocolHandler proto;

        /// <summary>
        /// Each value is sent as the numeric request type in the protocol header.
        /// </summary>
        enum RequestType
        {
            GetProviders = 17,
            GetContactBanks = 27
        }

        public ProviderTree()
        {
            elems = new ArrayList();
        }

        public void Add(Provider provider)
        {
            // Ties the provider to this collection; if the same provider is later added to another
            // tree, it points to that one instead.
            provider.tree = this;
            elems.Add(provider);
        }

        public Provider this[int id]
        {
            get
            {
                // Linear scan; if ids repeat, the first provider in list order wins, and null is
                // returned when none matches.
                foreach (Provider provider in this) if (provider.id == id) return provider;
                return null;
            }
        }

        public Provider this[string name]
        {
            get
            { 
                // Exact, case-sensitive comparison of names; returns the first match or null.
                foreach (Provider provider in this) if (provider.name == name) return provider;
                return null;
            }
        }

        /// <summary>
        /// Exposes the backing list itself, so items added through it bypass Add and get no tree
        /// link.
        /// </summary>
        public IList List
        {
            get { return elems; }
        }

        public void Sort()
        {
            // Uses each Provider's own comparison; ReadXml calls this after every successful load.
            elems.Sort();
        }

        public void Sort(IComparer comparer)
        {
            elems.Sort(comparer);
        }

        /// <summary>
        /// Returns the direct children of the given parent id in list order; 0 selects the top
        /// level, because ParseProviders gives top-level nodes parentId 0. Because it goes through
        /// Add, it also points each child's tree field at the returned collection.
        /// </summary>
        public ProviderTree GetProviders(int id)
        {
            ProviderTree children = new ProviderTree();
            foreach (Provider provider in this) if (id == provider.parentId) children.Add(provider);
            return children;
        }

        public FieldGroup GetFieldGroup(int id)
        {
            // Returns null when no group has this id.
            return fieldList[id];
        }


        public Provider DefaultSender
        {
            get
            {
                // Created lazily on first read and then cached; a set replaces it, and setting
                // null makes the next read build a fresh one.
                if (defSender == null)
                {
                    defSender = new Provider(7, new FieldGroup());
                    defSender.name = "Мобильный кошелек";
                }
                return defSender;
            }
            set
            {
                defSender = value;
            }
            
        }

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            elems.CopyTo(array, index);
        }

        public int Count
        {
            get { return elems.Count; }
        }

        public bool IsSynchronized
        {
            get { return elems.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return elems.SyncRoot;}
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return elems.GetEnumerator();
        }

        #endregion

        #region IXmlStorable Members

        public virtual string StoreFileName
        {
            // Saved as providers.xml under the application settings folder.
            get{ return Global.AppSettingsPath + "\\providers.xml"; }
        }

        public bool Crypted
        {
            get { return false; }
        }

        #endregion
        
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return Global.DefaultXmlSchema;
        }

        public void ReadXml(XmlReader reader)
        {
            // Loads the whole reply into a DOM, because provider parsing reads parent nodes and
            // field groups are searched for anywhere in the document.
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            // Only direct children of the root are checked for result-code, and only the first one
            // found is used. If none exists, resCode keeps its previous value, which is 0 on a
            // fresh instance.
            foreach (XmlNode root in doc.DocumentElement) if (root.Name == "result-code") 
            { 
                try
                {
                    resCode = int.Parse(root.InnerText);
                    break;
                }
                catch
                {
                    resCode = -1;
                    break;
                }
            }
            
            // On a nonzero code the current providers and field groups stay untouched.
            if (resCode != 0) return;
            elems.Clear();

            // Each top-level child starts a recursive walk; elements that are not provider nodes
            // are skipped together with everything under them.
            foreach (XmlNode root in doc.DocumentElement) ParseProviders(root);
            // Must follow ParseProviders, because it replaces the placeholder field groups the
            // providers were created with.
            ParseFields(doc);
            Sort();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("providers");
            // Starts from parent id 0, so only providers reachable from the top level through
            // parentId links are written.
            PopulateProvider(null, root);
            // Field group definitions follow the provider nesting as siblings under the root,
            // where ParseFields finds them by tag name.
            AddFields(root);
            doc.AppendChild(root);
            doc.Normalize();
            doc.Save(writer);
        }

        #endregion

        /// <summary>
        /// Writes one prvfgrp per stored group with its id, and one field element per item with fn,
        /// fm, ft and fl, the four attributes ParseFields requires before it accepts a field.
        /// </summary>
        private void AddFields(XmlElement xmlprv)
        {
            foreach (FieldGroup fgroup in fieldList)
            {
                XmlElement fgr = xmlprv.OwnerDocument.CreateElement("prvfgrp");
                XmlAttribute fgrAtr = xmlprv.OwnerDocument.CreateAttribute("id");
                fgrAtr.Value = fgroup.id.ToString();
                fgr.SetAttributeNode(fgrAtr);
                
                foreach (FieldItem fitem in fgroup)
                {
                    XmlElement field = fgr.OwnerDocument.CreateElement("field");
                    XmlAttribute fa = field.OwnerDocument.CreateAttribute("fn");
                    fa.Value = fitem.name;
                    field.SetAttributeNode(fa);
                    fa = field.OwnerDocument.CreateAttribute("fm");
                    fa.Value = fitem.mask;
                    field.SetAttributeNode(fa);
                    fa = field.OwnerDocument.CreateAttribute("ft");
                    fa.Value = fitem.title;
                    field.SetAttributeNode(fa);
                    fa = field.OwnerDocument.CreateAttribute("fl");
                    fa.Value = fitem.length.ToString();
                    field.SetAttributeNode(fa);
                    fgr.AppendChild(field);
                }
                
                xmlprv.AppendChild(fgr);
            }
        }

        /// <summary>
        /// Writes the children of provider, or of the top level when it is null, under elm and
        /// recurses into each one, producing the nesting that ParseProviders reads back into
        /// parentId. Groups use the id and name attributes and leaves use pid and pn, matching what
        /// ParseProviders looks for.
        /// </summary>
        private void PopulateProvider(Provider provider, XmlElement elm)
        {
            XmlAttribute a = null;
            int parentid = provider == null ? 0 : provider.id;
            foreach (Provider prv in GetProviders(parentid))
            {
                XmlElement xmlprv = elm.OwnerDocument.CreateElement(prv.isDir ? "prvgrp" : "prv");
                a = xmlprv.OwnerDocument.CreateAttribute(prv.isDir ? "id" : "pid");
                a.Value = prv.id.ToString();
                xmlprv.SetAttributeNode(a);
                a = xmlprv.OwnerDocument.CreateAttribute(prv.isDir ? "name" : "pn");
                a.Value = prv.name;
                xmlprv.SetAttributeNode(a);
                a = xmlprv.OwnerDocument.CreateAttribute("pos");
                a.Value = prv.pos.ToString();
                xmlprv.SetAttributeNode(a);
                // Optional values are written only when set; a missing com reads back as an empty
                // string, and a missing c, ma-a, mi-a or sum reads back as zero.
                if (prv.fullName != string.Empty)
                {
                    a = xmlprv.OwnerDocument.CreateAttribute("com");
                    a.Value = prv.fullName;
                    xmlprv.SetAttributeNode(a);
                }
                if (prv.cms != 0)
                {
                    a = xmlprv.OwnerDocument.CreateAttribute("c");
                    // Formatted with Global.NumberFormat, the same format ParseProviders uses to
                    // parse c.
                    a.Value = prv.cms.ToString(Global.NumberFormat);
                    xmlprv.SetAttributeNode(a);
                }
                if (prv.maxAmount.Value != 0)
                {
                    a = xmlprv.OwnerDocument.CreateAttribute("ma-a");
                    a.Value = prv.maxAmount.ToString();
                    xmlprv.SetAttributeNode(a);
                }
                if (prv.minAmount.Value != 0)
                {
                    a = xmlprv.OwnerDocument.CreateAttribute("mi-a");
                    a.Value = prv.minAmount.ToString();
                    xmlprv.SetAttributeNode(a);
                }
                if (prv.Fields != null)
                {
                    // Only the group id is written here; the group's fields are written once, in
                    // AddFields.
                    XmlElement fgrp = xmlprv.OwnerDocument.CreateElement("fgrp");
                    fgrp.InnerText = prv.Fields.id.ToString();
                    xmlprv.AppendChild(fgrp);
                }
                if (prv.fixedSum.Value != 0)
                {
                    XmlElement fsum = xmlprv.OwnerDocument.CreateElement("sum");
                    fsum.InnerText = prv.fixedSum.ToString();
                    xmlprv.AppendChild(fsum);
                }

                elm.AppendChild(xmlprv);
                // Recurses on prv.id, so the nesting depth follows the chain of parentId links.
                PopulateProvider(prv, xmlprv);
            }
        }

        /// <summary>
        /// Функция рекурсивного парсинга слоёв дерева провайдеров
        /// </summary>
        private void ParseProviders(XmlNode node)
        {
            // Any other element is ignored along with its subtree, so provider nodes are read only
            // when nested inside other provider nodes or placed directly under the root.
            if (node.Name == "prv" || node.Name == "prvgrp" || node.Name == "prvpin")
            {
                bool dir = false;
                // int.MinValue and float.MinValue mark a missing or invalid value; the check
                // before Add rejects the node if any required value still holds one.
                int id = int.MinValue;
                string name = null;
                int pos = int.MinValue;
                int parentId = 0;
                string com = string.Empty;
                float cms = float.MinValue;
                Money max = new Money(), min = new Money();
                FieldGroup fgrp = null;
                Money fixedsum = new Money(0, 0);
                bool isCorrect = true;

                // pos is required: if it is absent or cannot be parsed, the marker stays and the
                // node is not added.
                if (node.Attributes.GetNamedItem("pos") != null)
                {
                    string spos = node.Attributes.GetNamedItem("pos").Value;
                    try
                    {
                        pos = spos == null ? int.MinValue : int.Parse(spos);
                    }
                    catch
                    {
                        pos = int.MinValue;
                    }
                }
                else
                {
                    pos = int.MinValue;
                }

                if (node.Attributes.GetNamedItem("com") != null)
                    com = node.Attributes.GetNamedItem("com").Value;

                // c is optional and defaults to 0, but a present value that fails to parse rejects
                // the node.
                if (node.Attributes.GetNamedItem("c") != null)
                {
                    try
                    {
                        string c = node.Attributes.GetNamedItem("c").Value;
                        cms = float.Parse(c, Global.NumberFormat);
                    }
                    catch
                    {
                        cms = float.MinValue;
                    }
                }
                else
                {
                    cms = 0;
                }

                // Unlike the other attributes, these parses are not wrapped, so a malformed amount
                // ends ReadXml with Money.Parse's exception after elems has already been cleared.
                if (node.Attributes.GetNamedItem("ma-a") != null)
                    max = Money.Parse(node.Attributes.GetNamedItem("ma-a").Value);

                if (node.Attributes.GetNamedItem("mi-a") != null)
                    min = Money.Parse(node.Attributes.GetNamedItem("mi-a").Value);

                // If fgrp or sum occurs more than once, the last readable one wins.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes.Item(i).Name == "fgrp")
                    {
                        try
                        {
                            int fgrpId = int.Parse(node.ChildNodes.Item(i).InnerText);
                            // Only a placeholder carrying the id; ParseFields later swaps in the
                            // parsed group. An unparsable id leaves the provider without fields
                            // instead of rejecting it.
                            fgrp = new FieldGroup(fgrpId);
                        }
                        catch
                        {
                        }
                    }

                    if (node.ChildNodes.Item(i).Name == "sum")
                    {
                        try
                        {
                            fixedsum = Money.Parse(node.ChildNodes.Item(i).InnerText);
                        }
                        catch
                        {
                            // A bad fixed sum rejects this node, though its children are still
                            // parsed.
                            isCorrect = false;
                        }
                    }
                }

                // Groups carry their id in the id attribute and their name in name, while prv and
                // prvpin use pid and pn.
                if (node.Name == "prvgrp")
                {
                    dir = true;
                    if (node.Attributes.GetNamedItem("id") != null)
                    {
                        string sid = node.Attributes.GetNamedItem("id").Value;
                        try
                        {
                            id = sid == null ? int.MinValue : int.Parse(sid);
                        }
                        catch
                        {
                            id = int.MinValue;
                        }
                    }
                    else
                    {
                        id = int.MinValue;
                    }
                    if (node.Attributes.GetNamedItem("name") != null)
                        name = node.Attributes.GetNamedItem("name").Value;
                }
                else if (node.Name == "prv" || node.Name == "prvpin")
                {
                    dir = false;
                    if (node.Attributes.GetNamedItem("pid") != null)
                    {
                        string sid = node.Attributes.GetNamedItem("pid").Value;
                        try
                        {
                            id = sid == null ? int.MinValue : int.Parse(sid);
                        }
                        catch
                        {
                            id = int.MinValue;
                        }
                    }
                    else
                    {
                        id = int.MinValue;
                    }

                    if (node.Attributes.GetNamedItem("pn") != null)
                        name = node.Attributes.GetNamedItem("pn").Value;
                }

                // The parent id comes from the enclosing element: its id if it is a group, its pid
                // if it is a provider, and 0 for the root. Example: a prv with pid=12 inside a
                // prvgrp with id=3 gets parentId 3; placed directly under providers, it gets 0.
                XmlNode parent = node.ParentNode.Attributes.GetNamedItem("id");
                XmlNode parent2 = node.ParentNode.Attributes.GetNamedItem("pid");
                if (parent != null)
                {
                    try
                    {
                        parentId = int.Parse(parent.Value);
                    }
                    catch
                    {
                        parentId = int.MinValue;
                    }
                }
                else if (parent2 != null)
                {
                    try
                    {
                        parentId = int.Parse(parent2.Value);
                    }
                    catch
                    {
                        parentId = int.MinValue;
                    }
                }
                else
                {
                    parentId = 0;
                }

                // name may be an empty string but must be present; com is optional.
                if (id != int.MinValue && parentId != int.MinValue && name != null && pos != int.MinValue && cms != float.MinValue)
                {
                    if (isCorrect)
                    {
                        Provider prov = new Provider(id, fgrp);
                        prov.isDir = dir;
                        prov.id = id;
                        prov.name = name == null ? string.Empty : name;
                        prov.pos = pos;
                        prov.fullName = com == null ? string.Empty : com;
                        prov.parentId = parentId;
                        prov.cms = cms;
                        prov.maxAmount = max;
                        prov.minAmount = min;
                        prov.fields = fgrp;
                        prov.fixedSum = fixedsum;
                        Add(prov);
                    }
                }

                // Children are walked even when this node was rejected. If its id was valid, they
                // are added with a parentId naming a node that is missing from the list, and
                // PopulateProvider will not reach them.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                    ParseProviders(node.ChildNodes[i]);
            }
        }

        private void ParseFields(XmlDocument doc)
        {
            fieldList.Clear();
            // Searches the whole document, so prvfgrp elements are found at any depth.
            foreach (XmlNode root in doc.GetElementsByTagName("prvfgrp"))
            {
                int id = int.MinValue;
                if (root.Attributes.GetNamedItem("id") != null)
                {
                    try
                    {
                        id = int.Parse(root.Attributes.GetNamedItem("id").Value);
                    }
                    catch
                    {
                        id = int.MinValue;
                    }
                }
                else
                    id = int.MinValue;

                // A group without a readable id is dropped together with its fields.
                if (id != int.MinValue)
                {
                    FieldGroup flist = new FieldGroup(id);
                    foreach (XmlNode node in root.ChildNodes)
                        if (node.Name == "field")
                        {
                            string fn = null, fm = null;
                            int fl = int.MinValue;
                            string ft = null;
                            XmlNode field = null;
                            field = node.Attributes.GetNamedItem("fn");
                            if (field != null)
                                fn = field.Value;
                            field = node.Attributes.GetNamedItem("fm");
                            if (field != null)
                                fm = field.Value;
                            field = node.Attributes.GetNamedItem("ft");
                            if (field != null)
                                ft = field.Value;
                            field = node.Attributes.GetNamedItem("fl");
                            if (field != null)
                            {
                                try
                                {
                                    fl = int.Parse(field.Value);
                                }
                                catch
                                {
                                   fl = int.MinValue;
                                }
                            }

                            // A field lacking any of fn, fm, ft or a numeric fl is skipped; the
                            // rest of the group is kept.
                            if (fn != null && fm != null && fl != int.MinValue && ft != null)
                            {
                                FieldItem fi = new FieldItem();
                                fi.name = fn;
                                fi.mask = fm;
                                fi.title = ft;
                                fi.length = fl;
                                flist.Add(fi);
                            }
                        }
                        // Replaces the placeholder of every provider whose field group has this
                        // id; a provider whose group id has no prvfgrp keeps its placeholder. If
                        // two groups share an id, the providers end up with the later one, while
                        // GetFieldGroup returns the earlier.
                        foreach (Provider prv in this)
                        {
                            if (prv.fields != null)
                                if (prv.fields.id == id)
                                    prv.fields = flist;
                        }

                        fieldList.Add(flist);
                }
            }
        }

        
        /// <summary>
        /// Starts a provider download. The parameters are stored in fields because the IProtocol
        /// callbacks read them from there. The handler sees the connection before Send, and the
        /// reply is loaded into this same tree through ReadResponse.
        /// </summary>
        public void GetServerProviders(ProgressDelegate handler, ProtocolHandler proto, bool regionShared)
        {
            reqType = RequestType.GetProviders;
            this.proto = proto;
            this.regionShared = regionShared;
            HTTPConnection conn = new HTTPConnection();
            if (handler != null)
                handler(conn);
            conn.Send(this, false);
        }

        /// <summary>
        /// Starts a contact bank lookup; the results go into the caller's bankItems list, not into
        /// the tree.
        /// </summary>
        public void GetContactBanks(ProgressDelegate handler, ProtocolHandler proto, string level, string filter, List<ContactBankItem> bankItems)
        {
            reqType = RequestType.GetContactBanks;
            this.proto = proto;
            bankLevel = level;
            bankFilter = filter;
            this.bankItems = bankItems;
            HTTPConnection conn = new HTTPConnection();
            if (handler != null)
                handler(conn);
            conn.Send(this);
        }

        #region IProtocol Members

        public StringBuilder CreateRequest()
        {
            // The header carries the numeric request type; because the closing tag is appended at
            // the end, the header must leave the request element open.
            StringBuilder req = HTTPConnection.GetProtocolHeader(Global.User, ((int)reqType));
            if (reqType == RequestType.GetProviders)
            {
                // Full is 1 when region sharing is on and 2 otherwise; with_folder is always 1 for
                // this request type.
                req.Append("<extra name=\"login-id\">" + Global.User.Login + "</extra>");
                req.Append("<extra name=\"Full\">" + (regionShared ? "1" : "2") +"</extra>");
                req.Append("<extra name=\"with_folder\">1</extra>");
            }
            else if (reqType == RequestType.GetContactBanks)
            {
                // Level and filter pass through SecurityElement.Escape so that markup characters
                // in them cannot break the request XML.
                req.Append("<extra name=\"level\">").Append(System.Security.SecurityElement.Escape(bankLevel)).Append("</extra>");
                req.Append("<extra name=\"filter\">").Append(System.Security.SecurityElement.Escape(bankFilter)).Append("</extra>");
            }
            req.Append("</request>");
            return req;
        }

        /// <summary>
        /// Provider replies go through ReadXml and replace the tree's contents; bank replies are
        /// read as a stream up to the closing item-list.
        /// </summary>
        public void ReadResponse(XmlReader reader)
        {
            if (reqType == RequestType.GetProviders)
            {
                ReadXml(reader);
            }
            else if (reqType == RequestType.GetContactBanks)
            {
                bankItems.Clear();
                // Stops at the end of item-list or at the end of the stream, whichever comes
                // first.
                while (reader.Read())
                {
                    if (reader.Name == "item-list" && reader.NodeType == XmlNodeType.EndElement)
                        break;
                    if (reader.Name == "item" && reader.NodeType == XmlNodeType.Element)
                    {
                        try
                        {
                            // XmlReader returns null for a missing attribute, so an item without
                            // id or name is still added.
                            string id = reader.GetAttribute("id");
                            string name = reader.GetAttribute("name");
                            bankItems.Add(new ContactBankItem(id, name));
                        }
                        catch
                        {
                            // A failing item is logged and skipped, and the loop goes on with the
                            // next node.
                            Global.Log("Unable to read bank items at level: " + bankLevel + " filter: " + bankFilter);
                        }
                    }
                }
                Global.Log("count = "+bankItems.Count);
            }
        }

        public void HandleResult(ProtocolResultEventArgs args)
        {
            // The reply is parsed only after a successful transport with result code 0; otherwise
            // args pass through unchanged.
            if (args.ProtocolState == ProtocolState.OK && args.ResultCode == 0)
            {
                this.ReadResponse(args.Response);
                if (reqType == RequestType.GetProviders)
                {
                    // For provider lists, the code from the document body replaces the transport's
                    // 0, so callers see -1 for an unreadable result-code, or the server's own
                    // code, each with a matching message.
                    args.ResultCode = resCode;
                    if (resCode == 0)
                        args.Message = new DialogMessage("Список провайдеров загружен!", "", DialogMessage.IconType.Asterisk);
                    else if (resCode == -1)
                        args.Message = new DialogMessage("Невозможно прочесть список провайдеров", "Внимание", DialogMessage.IconType.Exclamation);
                    else
                        args.Message = new DialogMessage(HTTPConnection.GetResultValue(resCode), "Внимание", DialogMessage.IconType.Exclamation);
                }
            }
            // Called on every outcome, failures included, so the caller always gets the result
            // back.
            if (proto != null)
                proto(this, args);
        }

        public string ActionTextHeader
        {
            get 
            {
                // Bank lookups have no header text and return null.
                switch (reqType)
                {
                    case RequestType.GetProviders:
                        return "Загружаем список провайдеров";
                    default:
                        return null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain list of FieldGroup objects with lookup by group id; ProviderTree keeps the groups read
    /// by ParseFields in one instance.
    /// </summary>
    class FieldGroupList : ICollection, IEnumerable
    {
        private ArrayList elems;

        public FieldGroupList()
        {
            elems = new ArrayList();
        }

        public int Add(FieldGroup fields)
        {
            return elems.Add(fields);
        }

        /// <summary>
        /// Linear scan returning the first group with this id, or null.
        /// </summary>
        public FieldGroup this[int id]
        {
            get
            {
                foreach (FieldGroup elem in this)
                    if (elem.id == id) return elem;
                return null;
            }
        }

        public void Clear()
        {
            elems.Clear();
        }

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            elems.CopyTo(array, index);
        }

        public int Count
        {
            get { return elems.Count; }
        }

        public bool IsSynchronized
        {
            get { return elems.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return elems.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return elems.GetEnumerator();
        }

        #endregion
    }
}
