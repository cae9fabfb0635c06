// Stand-in for the JSON value type of the native half that drove the printers (Json::Value): an
// unmanaged handle, so that Json.Value* can point to it, over a token parsed by Newtonsoft.Json.
// Only the members the printers' ser calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Json
{
	public struct Value
	{
		private IntPtr handle;

		private class Node
		{
			public JToken Token;
			public Node Root;
			public List<GCHandle> Owned = new List<GCHandle>();
		}

		private Value(JToken token, Node root)
		{
			Node node = new Node { Token = token };
			node.Root = root ?? node;
			GCHandle gc = GCHandle.Alloc(node);
			node.Root.Owned.Add(gc);
			handle = GCHandle.ToIntPtr(gc);
		}

		/// <summary>Parses JSON text, keeping dates and decimals as they are written.</summary>
		public static Value Parse(string text)
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
			return new Value(JToken.ReadFrom(reader), null);
		}

		private Node Self
		{
			get { return handle == IntPtr.Zero ? null : (Node)GCHandle.FromIntPtr(handle).Target; }
		}

		private JToken Token
		{
			get { return Self == null ? null : Self.Token; }
		}

		/// <summary>Frees the value and every value taken from it; call once, on the parsed root.</summary>
		public void Free()
		{
			Node node = Self;
			if (node != null)
			{
				node.Root.Owned.ForEach(h => h.Free());
			}
			handle = IntPtr.Zero;
		}

		private Value Child(JToken token)
		{
			return token == null ? default(Value) : new Value(token, Self.Root);
		}

		/// <summary>The member of an object; a missing member is a null value.</summary>
		public Value get(string key)
		{
			JObject obj = Token as JObject;
			return Child(obj == null ? null : obj[key]);
		}

		/// <summary>The element of an array; an index out of range is a null value.</summary>
		public Value get(int index)
		{
			JArray array = Token as JArray;
			return Child(array == null || index < 0 || index >= array.Count ? null : array[index]);
		}

		public bool isNull()
		{
			return Token == null || Token.Type == JTokenType.Null;
		}

		public int size()
		{
			JContainer container = Token as JContainer;
			return container == null ? 0 : container.Count;
		}

		/// <summary>The text of a string or number; null is "".</summary>
		public string asString()
		{
			JValue value = Token as JValue;
			return value == null || value.Value == null ? "" : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
		}

		/// <summary>A number, or a string holding one; null is 0.</summary>
		public double asDouble()
		{
			string text = asString();
			return text.Length == 0 ? 0.0 : double.Parse(text, CultureInfo.InvariantCulture);
		}

		public int asInt()
		{
			return (int)asDouble();
		}
	}
}
