/*
 * Keeps a static registry of model objects: one per type, and separately any number keyed by
 * string id. The two maps are independent, so an id entry is never found by a type lookup, and
 * vice versa. Add by type alone creates the instance on first use and returns that same instance
 * afterwards. Reset replaces every stored model with whatever that model's own Reset returns.
 */
using System;
using System.Collections.Generic;

namespace SyneMex.ServerComs.Models
{
	public static class ModelManager
	{
		private static Dictionary<Type, IModel> _typeToModelMap = new Dictionary<Type, IModel>();
		private static Dictionary<string, IModel> _idToModelMap = new Dictionary<string, IModel>();

		/// <summary>
		/// With no model given, an existing entry is returned or a new one is built through the
		/// type's parameterless constructor, even a non-public one. With a model given,
		/// Dictionary.Add throws if the type is already registered.
		/// </summary>
		public static IModel Add(Type type, IModel model = null)
		{
			if (model == null)
			{
				if (!_typeToModelMap.TryGetValue(type, out model))
				{
					model = Activator.CreateInstance(type, true) as IModel;
					_typeToModelMap.Add(type, model);
				}
			}
			else
			{
				_typeToModelMap.Add(type, model);
			}

			return model;
		}

		public static T Add<T>() where T : IModel
		{
			return (T)Add(typeof(T));
		}

		public static T Add<T>(T model) where T : IModel
		{
			return (T)Add(typeof(T), model);
		}

		/// <summary>
		/// Throws on a duplicate id, like the typed Add with an explicit model.
		/// </summary>
		public static IModel Add(string id, IModel model)
		{
			_idToModelMap.Add(id, model);
			return model;
		}

		public static bool Has(Type type)
		{
			return type != null && _typeToModelMap.ContainsKey(type);
		}

		public static bool Has<T>() where T : IModel
		{
			return Has(typeof(T));
		}

		public static bool Has(string id)
		{
			return _idToModelMap.ContainsKey(id);
		}

		public static IModel Get(Type type)
		{
			IModel iModel = null;
			if (_typeToModelMap.TryGetValue(type, out iModel))
				return _typeToModelMap[type];

			return null;
		}

		public static T Get<T>() where T : IModel
		{
			return (T)Get(typeof(T));
		}

		public static IModel Get(string id)
		{
			IModel iModel = null;
			if (_idToModelMap.TryGetValue(id, out iModel))
				return _idToModelMap[id];

			return null;
		}

		public static IModel Remove(Type type)
		{
			IModel iModel = null;
			if (_typeToModelMap.TryGetValue(type, out iModel))
			{
				_typeToModelMap.Remove(type);
			}

			return iModel;
		}

		public static T Remove<T>()
		{
			return (T)Remove(typeof(T));
		}

		public static IModel Remove(string id)
		{
			IModel iModel = null;
			if (_idToModelMap.TryGetValue(id, out iModel))
			{
				_idToModelMap.Remove(id);
			}

			return iModel;
		}

		public static void Reset()
		{
			var newTypeMap = new Dictionary<Type, IModel>();
			foreach (KeyValuePair<Type, IModel> kvp in _typeToModelMap)
			{
				newTypeMap.Add(kvp.Key, kvp.Value.Reset());
			}

			_typeToModelMap.Clear();
			_typeToModelMap = newTypeMap;

			var newIdMap = new Dictionary<string, IModel>();
			foreach (KeyValuePair<string, IModel> kvp in _idToModelMap)
			{
				newIdMap.Add(kvp.Key, kvp.Value.Reset());
			}

			_idToModelMap.Clear();
			_idToModelMap = newIdMap;
		}
	}
}
