/*
 * Wraps Unity's JsonUtility and adds support for dictionaries, which JsonUtility cannot serialize
 * directly. A dictionary is turned into an array of key/value structs inside a serializable
 * container, and back again. ToJson<T,U> fills the container in the dictionary's enumeration
 * order. FromJson<T,U> parses the container and adds each entry to a new dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class ExtendedJsonUtility
	{
		[Serializable]
		private struct KeyValueContainer<T, U>
		{
			/// <summary>
			/// JsonUtility needs an object at the root, so the array sits in this field, giving
			/// JSON shaped like {"Content":[{"key":...,"value":...}]}.
			/// </summary>
			public KeyValue<T, U>[ ] Content;
			public KeyValueContainer( KeyValue<T, U>[ ] content )
			{
				Content = content;
			}
		}

		[Serializable]
		private struct KeyValue<T, U>
		{
			[SerializeField] private T key;
			[SerializeField] private U value;

			public T Key => key;

			public U Value => value;

			public KeyValue( KeyValuePair<T, U> keyValuePair ) : this( keyValuePair.Key, keyValuePair.Value ) { }

			public KeyValue( T key, U value )
			{
				this.key = key;
				this.value = value;
			}

			public static implicit operator KeyValuePair<T, U>( KeyValue<T, U> keyValue )
			{
				return new KeyValuePair<T, U>( keyValue.Key, keyValue.Value );
			}

			public static implicit operator KeyValue<T, U>( KeyValuePair<T, U> keyValue )
			{
				return new KeyValue<T, U>( keyValue.Key, keyValue.Value );
			}
		}

		public static Dictionary<T, U> FromJson<T, U>( string json )
		{
			var keyValueContainer = FromJson<KeyValueContainer<T, U>>( json );
			var dictionary = new Dictionary<T, U>( );

			// Missing or empty Content yields an empty dictionary, and a repeated key makes
			// Dictionary.Add throw.
			if( keyValueContainer.Content != null && keyValueContainer.Content.Length > 0 )
			{
				foreach( var keyValue in keyValueContainer.Content ) dictionary.Add( keyValue.Key, keyValue.Value );
			}

			return dictionary;
		}

		public static T FromJson<T>( string json )
		{
			return JsonUtility.FromJson<T>( json );
		}

		public static void FromJsonOverwrite( string json, object objectToOverwrite )
		{
			JsonUtility.FromJsonOverwrite( json, objectToOverwrite );
		}

		public static string ToJson<T, U>( Dictionary<T, U> dictionary, bool prettyPrint = false )
		{
			var keyValueArray = new KeyValue<T, U>[ dictionary.Count ];
			var i = 0;

			foreach( var pair in dictionary ) keyValueArray[ i++ ] = new KeyValue<T, U>( pair );

			return ToJson( new KeyValueContainer<T, U>( keyValueArray ), prettyPrint );
		}

		public static string ToJson( object obj )
		{
			return JsonUtility.ToJson( obj );
		}

		public static string ToJson( object obj, bool prettyPrint )
		{
			return JsonUtility.ToJson( obj, prettyPrint );
		}
	}
}
