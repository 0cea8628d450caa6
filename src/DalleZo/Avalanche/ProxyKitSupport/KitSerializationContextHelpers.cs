using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.ProxyKitSupport
{

	public class KitSerializationContextHelpers
	{
		// When serializing and deserializing across proxies, contained objects
		// need to know about the actual top-level kit object in the context
		// they live in.  These helpers store the base kit (keyed by the Kit type)
		// and the local kit (keyed by "LocalKit") in the dictionary held by the
		// StreamingContext's context object, so that objects being deserialized
		// can query them and use them.
		//
		// If no local kit held by a proxy kit is available, a spare proxy kit
		// built around the base kit is used as the last resort.

		public static Kit GetBaseKitFromStreamingContext(StreamingContext context)
		{
			// The cast assumes the streaming context was created with an IDictionary as its
			// context object; any other object throws here.
			System.Collections.IDictionary contextAsDictionary = 
				(System.Collections.IDictionary) context.Context;

			// This returns null if the base kit has not been stored yet.
			Kit baseKit =
				(Kit) contextAsDictionary[typeof (Kit)];

			return baseKit;
		}

		public static void SetBaseKitIntoStreamingContext (StreamingContext context,
			Kit baseKit)
		{
			System.Collections.IDictionary contextAsDictionary = 
				(System.Collections.IDictionary) context.Context;

			contextAsDictionary[typeof (Kit)] = baseKit;
		}

		public static Kit GetLocalKitFromStreamingContext(StreamingContext context)
		{
			System.Collections.IDictionary contextAsDictionary = 
				(System.Collections.IDictionary) context.Context;

			Kit localKit =
				(Kit) contextAsDictionary["LocalKit"];

			return localKit;
		}

		public static void SetLocalKitIntoStreamingContext (StreamingContext context,
			Kit localKit)
		{
			System.Collections.IDictionary contextAsDictionary = 
				(System.Collections.IDictionary) context.Context;

			contextAsDictionary["LocalKit"] = localKit;
		}

		public static void ClearLocalKitFromStreamingContext (StreamingContext context)
		{
			System.Collections.IDictionary contextAsDictionary = 
				(System.Collections.IDictionary) context.Context;

			// The Contains check avoids removing a key that is not present.
			if (contextAsDictionary.Contains ("LocalKit"))
				contextAsDictionary.Remove("LocalKit");
		}

		internal static ProxyKit GetProxyKitFromStreamingContext(StreamingContext context)
		{
			Kit localKit = GetLocalKitFromStreamingContext(context);
			IHeldByProxyKit asHeldByProxyKit = localKit as IHeldByProxyKit;

			// This branch covers a missing local kit or a local kit that is not held by a proxy
			// kit.
			if (asHeldByProxyKit == null)
			{
				// No localKit or it's not proxied; see if we have anything we can tell them

				// Note that we may not have and can't get the base kit at this time
				// because the local kit may not be constructed.
				if (ourSpareProxyKit == null)
				{
					// The spare proxy kit is built only once, from whichever base kit is present
					// on the first call. Later calls reuse it, even if the context holds a
					// different base kit.
					Kit baseKit = 
						KitSerializationContextHelpers.GetBaseKitFromStreamingContext(context);

					if (baseKit != null)
					{
						// The spare is static, so all deserializations in the process share it.
						ourSpareProxyKit = new ProxyKit(baseKit);
					}
				}

				// This is the last resort.
				return ourSpareProxyKit;
			}
			else
			{
				// There's a localKit and it's held by a proxy kit, so get it from there.
				return asHeldByProxyKit.GetProxyKitInternal();
			}
		}

		internal static void SetProxyKitIntoStreamingContext(StreamingContext context, ProxyKit proxyKit)
		{
			// The context stores the proxy's dynamic proxy as the local kit, not the ProxyKit
			// itself. GetProxyKitFromStreamingContext then finds it again through IHeldByProxyKit.
			SetLocalKitIntoStreamingContext(context, proxyKit.GetDynamicProxy());
		}

		public static void ForceSpareProxyKitCreation(Kit baseKit)
		{
			// This has no effect if a spare already exists, even if it was built on a different
			// base kit.
			if (ourSpareProxyKit == null)
				ourSpareProxyKit = new ProxyKit(baseKit);
		}

		public static Kit GetSpareDynamicProxyKit()
		{
			if (ourSpareProxyKit != null)
				return ourSpareProxyKit.GetDynamicProxy();

			// This returns null until a spare proxy kit has been created.
			return null;
		}

		static ProxyKit ourSpareProxyKit;
	}
}
