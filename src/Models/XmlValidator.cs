/*
 * Reads and checks settings from XML nodes, matching attribute and tag names while ignoring case.
 * Names that differ in case, are unknown or are missing are logged rather than thrown.
 * SetValidAttributes and SetValidChildNodes only report unexpected names. The getters fetch nodes,
 * attribute values, inner text, booleans or keys, and fall back to a default that the caller
 * gives. Only an empty name argument, or a null node where one is needed, throws; every other
 * problem goes to Log as a notice, warning or error, and the caller still gets a result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
	static class XmlValidator
	{
		#region Constructor(s)
		static XmlValidator()
		{
		}
		#endregion

		/// <summary>
		/// Each attribute of node is compared with expectedAttributes, ignoring case, and any
		/// attribute with no match is logged as a notice. A null or empty expectedAttributes means
		/// every attribute is reported. Unknown attributes are never removed and never cause a
		/// throw.
		/// </summary>
		public static void SetValidAttributes(XmlNode node, params string[] expectedAttributes)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			bool validAttribute;
			int j;
			foreach(XmlAttribute x in node.Attributes)
			{
				validAttribute = false;

				if(expectedAttributes != null && expectedAttributes.Length > 0)
				{
					for(j = 0; j < expectedAttributes.Length; j++)
					{
						if(String.Compare(x.Name, expectedAttributes[j], true) == 0)
						{
							validAttribute = true;
							break;
						}
					}
				}

				if(!validAttribute)
				{
					Log.Notice("Attribute '{0}' for '{1}' is not supported.  Check to make sure it's not a misspelling.", new object[] { x.Name, node.Name });
				}
			}
		}

		/// <summary>
		/// Works like SetValidAttributes, but over the direct children of parent. Comment and
		/// whitespace nodes are skipped, but text nodes are not, so parent's own inner text is
		/// reported as '#text' unless that name is expected.
		/// </summary>
		public static void SetValidChildNodes(XmlNode parent, params string[] expectedChildNodeNames)
		{
			if(parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			bool validNode;
			int j;
			foreach(XmlNode x in parent.ChildNodes)
			{
				// Ignore comments and whitespace when scanning node names.
				if(!x.Name.Equals("#comment") && !x.Name.Equals("#whitespace"))
				{
					validNode = false;
					if(expectedChildNodeNames != null && expectedChildNodeNames.Length > 0)
					{
						for(j = 0; j < expectedChildNodeNames.Length; j++)
						{
							if(String.Compare(x.Name, expectedChildNodeNames[j], true) == 0)
							{
								validNode = true;
								break;
							}
						}
					}

					if(!validNode)
					{
						Log.Notice("Node '{0}' under '{1}' is not supported.  Check to make sure it's not a misspelling.", new object[] { x.Name, parent.Name });
					}
				}
			}
		}

		/// <summary>
		/// First tries parent.SelectSingleNode(name), which matches only the exact case. If that
		/// fails, it scans the direct children ignoring case, takes the first match and warns when
		/// the case differs; for example, name "Locale" finds &lt;locale&gt; with a warning. A null
		/// parent yields null. When required, a missing node is logged as an error, but null is
		/// still returned.
		/// </summary>
		public static XmlNode GetChildNode(XmlNode parent, string name, bool required = false)
		{
			if(String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("String cannot be null or empty.", "name");
			}

			XmlNode result = null;
			if(parent != null)
			{
				result = parent.SelectSingleNode(name);

				// If we didn't find the node use a case insensitive comparison.
				if (result == null)
				{
					foreach (XmlNode x in parent.ChildNodes)
					{
						if (String.Compare(name, x.Name, true) == 0)
						{
							if (String.Compare(name, x.Name, false) != 0)
							{
								Log.Warning("Tag '{0}' under '{1}' is the wrong case, expecting '{2}'.", new object[] { x.Name, parent.Name, name });
							}
							result = x;
							break;
						}
					}
				}
			}

			if(required && result == null)
			{
				Log.Error("Required tag '{0}' under '{1}' is missing.", new object[] { name, parent == null ? null : parent.Name });
			}

			return result;
		}

		/// <summary>
		/// Collects every direct child whose name matches while ignoring case, in document order,
		/// with one warning for each child whose case differs. It never returns null: a null parent
		/// or no match gives an empty list, plus an error when atLeastOneRequired.
		/// </summary>
		public static List<XmlNode> GetChildNodes(XmlNode parent, string name, bool atLeastOneRequired = false)
		{
			if(String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("String cannot be null or empty.", "name");
			}

			List<XmlNode> result = new List<XmlNode>();
			if(parent != null)
			{
				foreach (XmlNode x in parent.ChildNodes)
				{
					if (String.Compare(name, x.Name, true) == 0)
					{
						if (String.Compare(name, x.Name, false) != 0)
						{
							Log.Warning("Tag '{0}' under '{1}' is the wrong case, expecting '{2}'.", new object[] { x.Name, parent.Name, name });
						}
						result.Add(x);
					}
				}
			}

			if(atLeastOneRequired && result.Count <= 0)
			{
				Log.Error("There aren't any '{0}' tags under '{1}' and at least one is required.", new object[] { name, parent == null ? null : parent.Name });
			}
			
			return result;
		}

		/// <summary>
		/// Reads the value through GetAttribute, passing required along, so a missing or empty
		/// value is logged there. A missing or empty value returns defaultValue. In any case, "1",
		/// "yes" and "true" give true, and "0", "no" and "false" give false.
		/// </summary>
		public static bool GetBooleanAttribute(XmlNode node, string attribute, bool required = false, bool defaultValue = false)
		{
			if(String.IsNullOrEmpty(attribute))
			{
				throw new ArgumentException("String cannot be null or empty.", "attribute");
			}

			bool result = false;
			bool foundAttribute = false;

			string value = GetAttribute(node, attribute, required); // null defaultValue
			if(!String.IsNullOrEmpty(value))
			{
				foundAttribute = true;
				string lowerCase = value.ToLower();
				switch(lowerCase)
				{
					case "1":
					case "yes":
					case "true":
						result = true;
						break;
					case "0":
					case "no":
					case "false":
						result = false;
						break;
					// Any other text still counts as found, so defaultValue is not used: "maybe"
					// logs an error and returns false even when defaultValue is true.
					default:
						Log.Error("Attribute '{0}' for the node '{1}' has a value of '{2}' cannot be converted to boolean.", new object[] { attribute, node.Name, value });
						break;
				}
			}

			if(!foundAttribute)
			{
				result = defaultValue;
			}

			return result;
		}

		/// <summary>
		/// Returns the value of the first attribute whose name matches while ignoring case, and
		/// warns when the case differs. When required, a missing attribute and an empty one are
		/// logged as two different errors. defaultValue replaces only a missing attribute: attr=""
		/// returns "", not the default.
		/// </summary>
		public static string GetAttribute(XmlNode node, string attribute, bool required = false, string defaultValue = null)
		{
			if(String.IsNullOrEmpty(attribute))
			{
				throw new ArgumentException("String cannot be null or empty.", "attribute");
			}

			string result = null;
			bool foundAttribute = false;

			if(node != null)
			{
				// Do a case insensitive lookup.
				foreach(XmlAttribute x in node.Attributes)
				{
					if(String.Compare(x.Name, attribute, true) == 0)
					{
						if(String.Compare(x.Name, attribute, false) != 0)
						{
							Log.Warning("Attribute '{0}' for tag '{1}' is the wrong case, expecting '{2}'.", new object[] { x.Name, node.Name, attribute });
						}
						result = x.Value;
						foundAttribute = true;
						break;
					}
				}
			}

			if(required)
			{
				if(result == null)
				{
					Log.Error("Required attribute '{0}' for tag '{1}' is missing.", new object[] { attribute, node == null ? null : node.Name });
				}
				else if(result.Length <= 0)
				{
					Log.Error("Required attribute '{0}' for tag '{1}' doesn't contain a value.", new object[] { attribute, node.Name });
				}
			}

			if(!foundAttribute || result == null)
			{
				result = defaultValue;
			}

			return result;
		}

		/// <summary>
		/// Takes the value from the attribute named valueAttribute first, then from node.InnerText,
		/// which includes the text of all descendants. If valueAttribute is null or empty, only the
		/// inner text is used.
		/// </summary>
		public static string GetValue(XmlNode node, string valueAttribute = null, bool required = false, string defaultValue = null)
		{
			string result = null;
			bool foundValue = false;

			if(node != null)
			{
				if(!String.IsNullOrEmpty(valueAttribute))
				{
					foreach(XmlAttribute x in node.Attributes)
					{
						if(String.Compare(x.Name, valueAttribute, true) == 0)
						{
							if(String.Compare(x.Name, valueAttribute, false) != 0)
							{
								Log.Warning("Attribute '{0}' for tag '{1}' is the wrong case, expecting '{2}'.", new object[] { x.Name, node.Name, valueAttribute });
							}
							result = x.Value;
							foundValue = true;
							break;
						}
					}
				}

				// If we didn't get a value from an attribute try the inner text of the node, but only if that node isn't empty.
				if(!foundValue && !String.IsNullOrEmpty(node.InnerText))
				{
					result = node.InnerText;
					foundValue = true;
				}
				else if(!String.IsNullOrEmpty(node.InnerText))
				{
					// Reached only when the attribute was found and the inner text is also
					// non-empty; the attribute's value is kept. An attribute that is present but
					// empty still counts as found, so "" is returned and the inner text is
					// ignored, while the required check below still logs it as missing.
					Log.Notice("Found a value in the inner text of '{0}' as well as the attribute '{1}', using what's in the attribute.", new object[] { node.Name, valueAttribute });
				}
			}

			if(required && String.IsNullOrEmpty(result))
			{
				if(String.IsNullOrEmpty(valueAttribute))
				{
					Log.Error("Required value is missing from the inner text of '{0}'", new object[] { node == null ? null : node.Name });
				}
				else
				{
					Log.Error("Required value is missing from the inner text of '{0}' or the attribute '{1}'.", new object[] { node == null ? null : node.Name, valueAttribute });
				}
			}

			if(!foundValue || result == null)
			{
				result = defaultValue;
			}

			return result;
		}

		/// <summary>
		/// Gets the key value for a particular node, it does this by checking the key attribute first and then the tag name.
		/// </summary>
		/// <param name="node">Node to check for a key value.</param>
		/// <param name="keyAttribute">Name of the key attribute.</param>
		/// <returns>The key value, or null when the node has neither a key attribute value nor a tag name.</returns>
		public static string GetKey(XmlNode node, string keyAttribute = null)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			string result = null;

			// The attribute value is used even when it is empty, because only a null result falls
			// back to node.Name. For example, <Item key=""> yields "" while <Item> yields "Item".
			if(!String.IsNullOrEmpty(keyAttribute))
			{
				// Do a case insensitive lookup.
				foreach(XmlAttribute x in node.Attributes)
				{
					if(String.Compare(x.Name, keyAttribute, true) == 0)
					{
						if(String.Compare(x.Name, keyAttribute, false) != 0)
						{
							Log.Warning("Attribute '{0}' for tag '{1}' is the wrong case, expecting '{2}'.", new object[] { x.Name, node.Name, keyAttribute });
						}
						result = x.Value;
						break;
					}
				}
			}

			// If we didn't find a value in the attribute, this is probably the
			// norm, use the name of the element itself.
			if(result == null)
			{
				if(!String.IsNullOrEmpty(node.Name))
				{
					result = node.Name;
				}
				else
				{
					Log.Error("Key could not be found for node, it contains no tag name and no specified key attribute", new object[0]);
				}
			}

			return result;
		}
	}
}
