/*
 * Describes targets of patch operations, each addressed by a path string. PropInfo exposes a
 * target as delegates for its type, reading, writing and equality. They come from explicit
 * delegates, from a read-only form with caller-supplied equality, or lazily from an object and one
 * of its reflected properties. The reflection form passes each incoming change through the base
 * class's ConvertType before setting it. AdapterPropInfo only bundles an adapter, an operation and
 * a target object.
 */
using System;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using inPoint.Core.API.Shared;
using inPoint.Utils;

namespace inPoint.Core.API.Templates
{
	public abstract class PathInfo
	{
		private readonly string _path;

		protected PathInfo(string path)
		{
			_path = path;
		}

		public string Path => _path;

		/// <summary>
		/// Generic conversion handles only JObject among JSON tokens, unlike the Type overload,
		/// which takes any JToken. A string already of type T returns through the T check before
		/// any JSON parsing. For T = int, the input "5" is parsed as JSON to 5.
		/// </summary>
		public static T ConvertType<T>(object value, OperationInfo operation = null)
		{
			if (value == null) return default;
			if (value is T t) return t;
			if (value is JObject jValue) return jValue.ToObject<T>();
			if (value is string s_) return JsonConvert.DeserializeObject<T>(s_);
			var message = $"Change should be an {typeof(T)} but reality: {value.FormatValue()} ({value.GetType()})";
			// When an operation is given, the message is prefixed with its op and path.
			throw operation == null
				? new InvalidCastException(message)
				: new InvalidCastException($"The path '{operation.Op} {operation.Path.FormatValue()}' failed: {message}");
		}

		public static object ConvertType(Type type, object value, OperationInfo operation = null)
		{
			// A null target type is treated as object.
			if (type == null) type = typeof(object);
			if (value == null) return type.GetDefaultValue();
			// An exact type match passes through unchanged; a JSON token (object or array) or string
			// is read as JSON; any other value the type accepts (a subtype, an interface, object, a
			// boxed int for int?) passes as it is, and a number of another type for a numeric or enum
			// type is read as JSON reads it (a long for an int).
			if (value.GetType() == type) return value;
			if (value is JToken jValue) return jValue.ToObject(type);
			if (value is string s_) return JsonConvert.DeserializeObject(s_, type);
			if (type.IsInstanceOfType(value)) return value;
			var valueType = Nullable.GetUnderlyingType(type) ?? type;
			// For type int? and a boxed 5L, the exact, token, string and instance checks all fail.
			// The underlying int is primitive, so JValue converts the long to 5.
			if ((valueType.IsPrimitive || valueType.IsEnum) && value.GetType().IsPrimitive) return new JValue(value).ToObject(type);
			var message = $"Change should be an {type} but reality: {value.FormatValue()} ({value.GetType()})";
			throw operation == null
				? new InvalidCastException(message)
				: new InvalidCastException($"The path '{operation.Op} {operation.Path.FormatValue()}' failed: {message}");
		}
	}

	public class PropInfo : PathInfo
	{
		/// <summary>
		/// Holds the target object and its reflected property. These are resolved on the first use
		/// of Type, Read or Write and then cached, so the factory runs once.
		/// </summary>
		private readonly Lazy<(object, System.Reflection.PropertyInfo)> _propertyItem;

		public PropInfo(
			string path, Func<Type> type, Func<object> read
			, Action<object> write) : base(path)
		{
			Type = type ?? throw new ArgumentNullException(nameof(type));
			Read = read ?? throw new ArgumentNullException(nameof(read));
			Write = write ?? throw new ArgumentNullException(nameof(write));
			// Reads at call time, so equality reflects the property's current value.
			IsEqual = o => Read().IsEqual(o);
		}

		public PropInfo(
			string path, Func<Type> type, Func<object> read
			, Func<object, bool> isEqual) : base(path)
		{
			Type = type ?? throw new ArgumentNullException(nameof(type));
			Read = read ?? throw new ArgumentNullException(nameof(read));
			// Read-only form: any write throws, and equality comes from the caller.
			Write = o => throw new NotImplementedException($"These property is unsupported writing ({o.FormatValue()})!");
			IsEqual = isEqual ?? throw new ArgumentNullException(nameof(isEqual));
		}

		public PropInfo(
			string path, Func<(object, System.Reflection.PropertyInfo)> propertyItem) : base(path)
		{
			if (propertyItem == null) throw new ArgumentNullException(nameof(propertyItem));
			_propertyItem = new Lazy<(object, System.Reflection.PropertyInfo)>(propertyItem);
			Type = () => _propertyItem.Value.Item2.PropertyType;
			Read = () => _propertyItem.Value.Item2.GetValue(_propertyItem.Value.Item1);
			// No operation is passed, so a failed conversion's message carries no path.
			Write = (change) => _propertyItem.Value.Item2.SetValue(_propertyItem.Value.Item1, ConvertType(Type(), change));
			IsEqual = o => Read().IsEqual(o);
		}

		public Func<Type> Type { get; }

		public Func<object> Read { get; }

		public Action<object> Write { get; }

		public Func<object, bool> IsEqual { get; }
	}

	public class AdapterPropInfo : PathInfo
	{
		private readonly IObjectAdapterEx _adapter;
		private readonly Operation _operation;
		private readonly object _objectToApplyTo;

		/// <summary>
		/// Arguments are stored without null checks.
		/// </summary>
		public AdapterPropInfo(
			string path, IObjectAdapterEx adapter, Operation operation
			, object objectToApplyTo) : base(path)
		{
			_adapter = adapter;
			_operation = operation;
			_objectToApplyTo = objectToApplyTo;
		}

		public IObjectAdapterEx Adapter => _adapter;

		public Operation Operation => _operation;

		public object ObjectToApplyTo => _objectToApplyTo;
	}
}
