/*
 * Wraps the Upsight SDK behind static calls for custom events, milestones, location, monetization
 * events and typed user attributes. Init must run first, because it creates the attribute cache
 * that every SetAttribute overload reads and writes. A SetAttribute overload calls the SDK only
 * when the name is new or the cached value of that type differs, so repeating an identical set
 * makes no SDK call. Monetization events get the standard event fields from StatsManager, plus an
 * order id when one is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CYNOVIA.UI;


namespace CYNOVIA.Stats
{
	public class UpsightService
	{
		/// <summary>
		/// Cache entry holding the last value sent for one attribute name; each constructor fills
		/// one field and zeroes the others.
		/// </summary>
		private struct UpsightValue
		{
			public string _string;
			public int _int;
			public bool _bool;

			public UpsightValue(string val)
				:this()
			{
				_string = val;
				_int = 0;
				_bool = false;
			}
			public UpsightValue(int val)
				:this()
			{
				_string = null;
				_int = val;
				_bool = false;
			}
			public UpsightValue(bool val)
				:this()
			{
				_string = null;
				_int = 0;
				_bool = val;
			}
		}
		/// <summary>
		/// Maps an attribute name to the last value sent. One entry per name is shared by all three
		/// SetAttribute overloads, and each overload compares only its own field.
		/// </summary>
		private static Dictionary<string, UpsightValue> _attributeCache;
		public UpsightService(){}

		public static void Init() 
		{
			_attributeCache = new Dictionary<string, UpsightValue>();
			Upsight.init();
		}
		
		
		public static void RecordCustomEvent( string eventName, Dictionary<string, object> properties = null )
		{
			Upsight.recordCustomEvent(eventName, properties);
		}
		public static void RecordMilestone( string scope )
		{
			Upsight.recordMilestoneEvent(scope);
		}
		
		
		public static void SetAttribute( string attrName, bool attrValue )
		{
			bool updated = false;
			if(!_attributeCache.ContainsKey(attrName)) 
			{
				UpsightValue upsightValue = new UpsightValue(attrValue);
				_attributeCache.Add(attrName, upsightValue);
				updated = true;
			}
			else if(_attributeCache[attrName]._bool != attrValue) 
			{
				// UpsightValue is a struct, so the indexer returns a copy; the changed copy must
				// be stored back or the cache keeps the old value.
				UpsightValue cachedValue = _attributeCache[attrName];
				cachedValue._bool = attrValue;
				_attributeCache[attrName] = cachedValue;
				updated = true;
			}
			
			if(updated)
			{
				Upsight.setUserAttributeBool(attrName, attrValue);
			}
		}
		public static void SetAttribute( string attrName, float attrValue )
		{
			throw new Exception("Float is not Valid in a PLIST");
		}
		public static void SetAttribute( string attrName, int attrValue )
		{
			bool updated = false;
			if(!_attributeCache.ContainsKey(attrName)) 
			{
				UpsightValue upsightValue = new UpsightValue(attrValue);
				_attributeCache.Add(attrName, upsightValue);
				updated = true;
			}
			else if(_attributeCache[attrName]._int != attrValue) 
			{
				UpsightValue cachedValue = _attributeCache[attrName];
				cachedValue._int = attrValue;
				_attributeCache[attrName] = cachedValue;
				updated = true;
			}
			
			if(updated)
			{
				Upsight.setUserAttributeInt(attrName, attrValue);
			}
		}
		public static void SetAttribute( string attrName, string attrValue )
		{
			bool updated = false;
			if(!_attributeCache.ContainsKey(attrName)) 
			{
				UpsightValue upsightValue = new UpsightValue(attrValue);
				_attributeCache.Add(attrName, upsightValue);
				updated = true;
			}
			else if(_attributeCache[attrName]._string != attrValue) 
			{
				UpsightValue cachedValue = _attributeCache[attrName];
				cachedValue._string = attrValue;
				_attributeCache[attrName] = cachedValue;
				updated = true;
			}
			
			if(updated)
			{
				Upsight.setUserAttributeString(attrName, attrValue);
			}
		}
		
		public static string GetAttribute( string attrName )
		{
			return Upsight.getUserAttributeString(attrName);
		}
		public static string RemoveAllAttributes()
		{
			return String.Empty;
		}
		
		public static void SetLocation(float latitude, float longitude)
		{
			Upsight.setLocation(latitude, longitude);
		}

		public static void SendMonetizationEvent(double totalPrice, string currency, UpsightPurchaseResolution resolution, string product, string transactionId )
		{
			// Currency and product must both be non-empty; otherwise only a warning is logged and
			// no event is sent.
			if( (string.IsNullOrEmpty(currency)) || (string.IsNullOrEmpty(product)) )
			{
				Debug.LogWarning("Invalid currency or product detected! - Unable to send Upsight.SendMonetizationEvent");
				return;
			}
			
			//Cache - Custom Attributes
			Dictionary<string, object> customAttributes = CYNOVIA.Stats.StatsManager.GetStandardUpsightEvents();
			if( !string.IsNullOrEmpty(transactionId) )
				customAttributes.Add("order_id", transactionId);

			// totalPrice fills two argument positions with a count of 1, and customAttributes
			// carries the standard fields plus order_id when a transaction id was given.
			Upsight.recordMonetizationEvent(totalPrice, currency, resolution, product, totalPrice, 1, customAttributes);
		}
	}
}
