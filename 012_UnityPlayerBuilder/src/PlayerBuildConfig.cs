/*
 * Reads a build description from the "BuildConfig" text resource through LitJson and exposes it
 * through static accessors backed by one lazily created instance. The first accessor call triggers
 * the single load attempt, and every accessor returns null or an empty array when no instance
 * exists. The JSON constructor pairs each dimension with the variant at the same index for lookup
 * by dimension. ToJson serialises the inner object back with the same mapper.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Unity.PlayerBuilder
{
	public class PlayerBuildConfig
	{
		private class PlayerBuildConfigInternal
		{
			public string[] _dimensions;
			public string[] _variants;
			public string   _appVersion;

			public Dictionary<string, object>	_allProperties;
		}

		private PlayerBuildConfigInternal	_internalConfig;

		private Dictionary<string, string>  _variantMap = new Dictionary<string, string>();

		private static PlayerBuildConfig	_instance;
		private static bool					_initialized = false;

		private static string	_rawJson;

		public 			PlayerBuildConfig(string json)
		{
			_internalConfig	= JsonMapper.ToObject<PlayerBuildConfigInternal>(json);

			int index = 0;
			// Pairs by index, so _variants needs at least as many entries as _dimensions, and a
			// repeated dimension makes Dictionary.Add throw.
			foreach( string d in _internalConfig._dimensions )
			{
				_variantMap.Add(d, _internalConfig._variants[index]);
				index++;
			}
		}

		public	PlayerBuildConfig(
			string[] dimensions,
			string[] variants,
			string appVersion,
			Dictionary<string, object> allProperties)
		{
			_internalConfig				= new PlayerBuildConfigInternal();
			_internalConfig._dimensions	= dimensions;
			_internalConfig._variants	= variants;
			_internalConfig._appVersion	= appVersion;
			_internalConfig._allProperties = allProperties;
		}

		public	string	ToJson()
		{
			string outJson = JsonMapper.ToJson(_internalConfig);
			return outJson;
		}

		private static PlayerBuildConfig Get
		{
			get
			{
				if ((_instance == null) && (_initialized == false))
				{
					// Set before loading so a missing resource is tried only once; later reads
					// return null without calling Resources.Load again.
					_initialized = true;
					TextAsset resourceConfig = Resources.Load<TextAsset>("BuildConfig");
					if (!resourceConfig)
					{
						return null;
					}
					_rawJson = resourceConfig.text;

					_instance = new PlayerBuildConfig(_rawJson);
				}

				return _instance;
			}
		}

		public static string[] variants
		{
			get
			{
				if (exists == false)
				{
					return new string[0];
				}

				return Get._internalConfig._variants;
			}
		}

		public static string GetVariant(string dim)
		{
			if (Get == null)
			{
				return null;
			}

			// An unknown dimension throws KeyNotFoundException here instead of returning null.
			return Get._variantMap[dim];
		}

		public static bool	exists
		{
			get
			{
				return Get != default(PlayerBuildConfig); 
			}
		}
		public static string	appVersion
		{
			get
			{
				if (Get == null)
				{
					return null;
				}

				return Get._internalConfig._appVersion; 
			}
		}

		public static object	GetProperty(string pName)
		{
			if (Get == null)
			{
				return null;
			}
			
			Dictionary<string, object> allProperties = Get._internalConfig._allProperties;
			if (allProperties.ContainsKey(pName) == true)
			{
				return allProperties[pName];
			}

			return null;
		}

		public static string rawJson
		{
			get
			{
				if (Get == null)
				{
					return null;
				}

				return _rawJson;
			}
		}
	}
}
