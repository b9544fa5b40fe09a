/*
 * Keeps the latest response for each key and vtype in a process-wide concurrent dictionary,
 * stamped with the time it was stored. GetData returns that response only while it is no older
 * than a given number of seconds. AddData must have stored a key and vtype before GetData can
 * return anything for them.
 */
using System.Collections.Concurrent;

using Us.Core.FrameWork.Utils;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex.kcrp
{
	public class KNCrpCacheTools
	{
		/// <summary>
		/// Outer key is item.key; the inner status map is keyed by vtype and holds one response
		/// with its storage time.
		/// </summary>
		public static ConcurrentDictionary<string, KCrpEntity_Cache_Item> _cache = new ConcurrentDictionary<string, KCrpEntity_Cache_Item>();


		public static void AddData(KCrpEntity_Response item)
		{
			var cdata = new KCrpEntity_Response_Cache()
			{
				item = item,
				dt = UsKDateTools.Now()
			};
			// Check and insert are separate steps, so two concurrent first adds for one key can
			// race; GetOrAdd keeps one entry and each add sets its own item in it.
			if (_cache.ContainsKey(item.key))
			{
				if (_cache[item.key].status.ContainsKey(item.vtype))
				{
					// The newest add replaces the older entry and resets its timestamp.
					_cache[item.key].status[item.vtype] = cdata;
				}
				else
				{
					_cache[item.key].status.AddOrUpdate(item.vtype, cdata, (key, oldValue) =>cdata);
				}
			}
			else
			{

				var xData = new KCrpEntity_Cache_Item
				{
					status = new ConcurrentDictionary<int, KCrpEntity_Response_Cache>()
				};
				xData.status.TryAdd(item.vtype, cdata);



				_cache.GetOrAdd(item.key, xData).status[item.vtype] = cdata;

			}

		}
		/// <summary>
		/// Age is now minus the stored time; with the default 60, an entry stored 61 seconds ago
		/// gives null, while one exactly 60 seconds old is returned because the test is strictly
		/// greater.
		/// </summary>
		public static KCrpEntity_Response GetData(KCrpEntity_Response o,int csecond=60)
		{

			var skey = o.key;

			KCrpEntity_Response succRes = null;

			if (_cache.ContainsKey(skey))
			{

				// TryGetValue covers the gap between the ContainsKey check and the read.
				if (!_cache.TryGetValue(skey, out var flg))
				{
					return succRes;
				}

				if (!flg.status.ContainsKey(o.vtype))
				{
					return succRes;
				}

				var cres = flg.status[(o.vtype)];

				var dt = UsKDateTools.Now();

				var skeep = dt - cres.dt;

				var xsec = skeep.TotalSeconds;

				if (xsec > csecond)
				{
					return null;
				}

				return cres.item;

			}

			return succRes;
		}


	}
}
