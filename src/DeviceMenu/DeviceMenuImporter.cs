/*
 * Turns a JSON device map, given as UTF-8 bytes, into an Устройство whose Ветви hold a tree of
 * Node objects, and decodes each parameter's packed type, flag and scale fields along the way.
 * Import strips a byte-order mark, checks the format marker and the top-level tree array, resolves
 * the display name, then hands each tree entry to ParseNode. ParseNode recurses through groups,
 * building dotted tag paths and advancing one shared parameter counter passed by ref, so
 * parameters are numbered consecutively in depth-first order across the whole tree. Hidden
 * parameters and groups left with no children come back as null and are dropped by their caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Text;
using MViewer.Constructor.Service.DeviceParser;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.DeviceMenu
{
	internal static class DeviceMenuImporter
	{
		/// <summary>
		/// Builds the runtime device model from the stable JSON contract.
		/// </summary>
		public static Устройство Import(byte[] json, string deviceName = null)
		{
			if (json == null) throw new ArgumentNullException("json");

			JObject document;
			try
			{
				// Skips a leading UTF-8 byte-order mark; the decoder is built to throw on invalid
				// bytes, so malformed input becomes the FormatException below instead of being
				// read with replacement characters.
				int offset = json.Length >= 3 && json[0] == 0xEF && json[1] == 0xBB && json[2] == 0xBF ? 3 : 0;
				document = JObject.Parse(new UTF8Encoding(false, true).GetString(json, offset, json.Length - offset));
			}
			catch (Exception ex)
			{
				throw new FormatException("JSON карты устройства повреждён.", ex);
			}

			// A missing or non-matching format value casts to null or another number and fails
			// this test, as does a tree value that is not an array.
			if ((int?)document["format"] != 1 || !(document["tree"] is JArray tree))
				throw new FormatException("Формат JSON-карты не поддерживается.");

			deviceName = ResolveDeviceName(document, deviceName);
			Устройство device = new Устройство(deviceName)
			{
				ViewName = deviceName,
				FullName = deviceName
			};

			// One counter is shared by every ParseNode call through ref, so the index keeps rising
			// across top-level entries and nested groups alike.
			int parameterIndex = 0;
			for (int i = 0; i < tree.Count; i++)
			{
				var node = ParseNode(tree[i], i.ToString(CultureInfo.InvariantCulture), ref parameterIndex);
				if (node != null) device.Ветви.Add(node);
			}

			if (device.Ветви.Count == 0)
				throw new FormatException("Карта устройства не содержит разделов или параметров.");
			return device;
		}

		/// <summary>
		/// A caller-supplied name that is not blank wins; otherwise the first non-null value among
		/// four embedded keys is used, and a blank or missing result falls back to the built-in
		/// default name, trimmed in either case.
		/// </summary>
		internal static string ResolveDeviceName(JObject document, string deviceName)
		{
			string embeddedName = (string)document["deviceName"]
				?? (string)document["DeviceName"]
				?? (string)document["device_name"]
				?? (string)document["name"];
			string resolved = string.IsNullOrWhiteSpace(deviceName) ? embeddedName : deviceName;
			return string.IsNullOrWhiteSpace(resolved) ? "Устройство" : resolved.Trim();
		}

		/// <summary>
		/// nodeCode is the node's position path, for example "0" for the first top-level entry and
		/// "0.1" for its second child.
		/// </summary>
		private static Node ParseNode(JToken token, string nodeCode, ref int parameterIndex)
		{
			if (!(token is JObject node)) throw new FormatException("Узел карты имеет неверный формат.");
			string type = RequiredString(node, "type");
			string name = RequiredString(node, "name");

			if (type == "group")
			{
				// The group's Parameter receives the current counter value but does not advance
				// it, so only real parameters consume indices.
				Node group = new Node(new Parameter(name, nodeCode, parameterIndex)
				{
					Подсказка = (string)node["desc"] ?? string.Empty,
					Полный_параметр = System.Windows.Visibility.Hidden,
					Запись = false
				});

				if (!(node["child"] is JArray groupItems))
					throw new FormatException($"Группа «{name}» не содержит массива child.");

				for (int i = 0; i < groupItems.Count; i++)
				{
					string childTag = nodeCode + "." + i.ToString(CultureInfo.InvariantCulture);
					var child = ParseNode(groupItems[i], childTag, ref parameterIndex);
					if (child != null) group.Nodes.Add(child);
				}
				// A group whose children were all hidden or empty returns null, and its parent
				// drops it in turn.
				return group.Nodes.Count > 0 ? group : null;
			}

			if (type != "param")
				throw new FormatException($"Неизвестный тип узла «{type}».");

			JObject info = node["info"] as JObject
				?? throw new FormatException($"Параметр «{name}» не содержит info.");
			JObject config = node["config"] as JObject
				?? throw new FormatException($"Параметр «{name}» не содержит config.");
			uint address = RequiredUInt32(node, "addr");
			uint types = RequiredUInt32(config, "types");
			uint packedBits = RequiredUInt32(config, "bits");
			uint data = RequiredUInt32(config, "data");
			// data is checked only against the UInt32 range because its bit fields (exponent,
			// payload size) are decoded later.
			if (address > ushort.MaxValue || types > ushort.MaxValue || packedBits > ushort.MaxValue)
				throw new FormatException($"Параметр «{name}» выходит за поддерживаемый диапазон.");

			DeviceMenuParameterFlags flags = (DeviceMenuParameterFlags)(ushort)packedBits;
			// Hidden parameters are skipped before the counter is incremented, so they leave no
			// gap in the numbering.
			if (flags.HasFlag(DeviceMenuParameterFlags.Hidden)) return null;

			// The low three bits give a decimal exponent: with data = 2 the divisor is 100, so a
			// raw min of 1500 becomes 15.0.
			int exponent = (int)(data & 7);
			double divisor = Math.Pow(10, exponent);
			Parameter parameter = ConstructorItemsBuilderHelper.CreateFullParameter(true);
			parameter.Название = name;
			parameter.Тэг = nodeCode;
			parameter.Индекс_среди_всех_параметров = parameterIndex++;
			parameter.Адрес = address.ToString(CultureInfo.InvariantCulture);
			parameter.Подсказка = (string)node["desc"] ?? string.Empty;
			parameter.Единица_измерения = (string)node["unit"] ?? string.Empty;
			parameter.Мин = RequiredInt64(info, "min") / divisor;
			parameter.Макс = RequiredInt64(info, "max") / divisor;
			parameter.Заводские = RequiredInt64(info, "def") / divisor;
			parameter.Коэффициент = exponent;
			parameter.Запись = !flags.HasFlag(DeviceMenuParameterFlags.ReadOnly);
			ApplyType(parameter, types, data);

			// Labels map to raw values by position: the first label is value 0, the next 1, and so
			// on, stored both as combo items and as "value:label" strings.
			if (node["strings"] is JArray labels)
			{
				int rawValue = 0;
				foreach (JToken item in labels)
				{
					string label = (string)item ?? string.Empty;
					parameter.Строки.Add(new Элемент_Комбо
					{
						Тэг = rawValue.ToString(CultureInfo.InvariantCulture),
						Строка = label
					});
					parameter.Значение_и_формат.Значение.Элементы.Add(
						rawValue.ToString(CultureInfo.InvariantCulture) + ":" + label);
					rawValue++;
				}
			}
			return new Node(parameter);
		}

		/// <summary>
		/// Decodes the types word into bit fields; for example types = 0x125 gives base type 5
		/// (UINT32), semantic type 2 (IP) and display format 1 (BIN).
		/// </summary>
		private static void ApplyType(Parameter parameter, uint types, uint data)
		{
			int baseType = (int)(types & 15);
			int semanticType = (int)((types >> 4) & 15);
			int format = (int)((types >> 8) & 3);
			// Bits 17 to 27 of data hold an element count; zero means a single value.
			int payloadSize = (int)((data >> 17) & 2047);

			string baseName;
			switch (baseType)
			{
				case 0: baseName = "INT8"; break;
				case 1: baseName = "UINT8"; break;
				case 2: baseName = "INT16"; break;
				case 3: baseName = "UINT16"; break;
				case 4: baseName = "INT32"; break;
				case 5: baseName = "UINT32"; break;
				case 6: baseName = "FLOAT"; break;
				default: throw new FormatException($"Неизвестный тип данных {baseType}.");
			}

			string currentType;
			switch (semanticType)
			{
				case 2: currentType = "IP"; break;
				case 3: currentType = "MAC"; break;
				case 4: currentType = "UNION"; break;
				case 5: currentType = "STR"; break;
				case 6: currentType = "TIME"; break;
				case 7: currentType = "DATE"; break;
				case 8: currentType = baseName + "_ARRAY"; break;
				case 9: currentType = "CHAR_ARRAY"; break;
				// Semantic values not listed here (including 0 and 1) fall back to the plain base
				// type name.
				default: currentType = baseName; break;
			}
			parameter.Значение_и_формат.Формат.Текущий_элемент = currentType;
			parameter.Вид.Текущий_элемент = format == 1 ? "BIN" : format == 2 ? "HEX" : "DEC";

			// Element width in bytes: 4 for 32-bit and float types, 1 for 8-bit types, otherwise
			// 2.
			int unit = baseType is 4 or 5 or 6 ? 4 : (baseType is 0 or 1 ? 1 : 2);
			int byteLength = payloadSize > 0 ? unit * payloadSize : unit;
			// Size is rounded up to an even byte count with a minimum of 2: three UINT8 elements
			// give 3 bytes and a size of 4, and a single INT8 gives 2.
			int displaySize = Math.Max(2, byteLength + (byteLength % 2));
			string size = displaySize.ToString(CultureInfo.InvariantCulture);
			// The size string is added to the list if absent so the chosen current item is always
			// one of the offered items.
			if (!parameter.Размер.Элементы.Contains(size)) parameter.Размер.Элементы.Add(size);
			parameter.Размер.Текущий_элемент = size;
		}

		private static string RequiredString(JObject source, string name)
		{
			return (string)source[name] ?? throw new FormatException("В карте отсутствует поле " + name + ".");
		}

		/// <summary>
		/// Rejects negative values and values above UInt32 range, so any field read through here
		/// fits in uint.
		/// </summary>
		private static uint RequiredUInt32(JObject source, string name)
		{
			long value = RequiredInt64(source, name);
			if (value < 0 || value > uint.MaxValue)
				throw new FormatException("Поле " + name + " выходит за диапазон UInt32.");
			return (uint)value;
		}

		/// <summary>
		/// A missing field casts to null and throws a FormatException naming the field.
		/// </summary>
		private static long RequiredInt64(JObject source, string name)
		{
			return (long?)source[name] ?? throw new FormatException("В карте отсутствует поле " + name + ".");
		}
	}
}
