using System.Collections.Generic;
using Soomla;
using Soomla.Store;

/// <summary>
/// Store asset definitions: three power-up currencies and nine packs sold through the market, with
/// no goods or categories.
/// </summary>
public class ItemAssets : IStoreAssets {
    /// <summary>
    /// The asset version is fixed at 0.
    /// </summary>
    public int GetVersion() {
        return 0;
    }

	/// <summary>
	/// Static counters shared across the game, starting at zero. Nothing in this class changes
	/// them.
	/// </summary>
	public static int slowOrbitCount = 0;
	public static int plusTimeCount = 0;
	public static int unbeatableBallCount = 0;

	/// <summary>
	/// The item id is the key that the packs below use to name the currency they grant, so renaming
	/// it means updating every pack that refers to it.
	/// </summary>
	public static VirtualCurrency SLOW_ORBIT = new VirtualCurrency(
		"Slow",								// name
		"Slow down the orbit’s rotation speed.",									// description
		"SLOW_ORBIT_ID"						// item id
	);

	public static VirtualCurrency PLUS_TIME = new VirtualCurrency(
		"Time",								// name
		"Increases your prep time by 20 secs.",									// description
		"PLUS_TIME_ID"						// item id
	);

	public static VirtualCurrency INVINCIBLE = new VirtualCurrency(
		"Invincible",							// name
		"Get rid of everything in your way.",									// description
		"INVINCIBLE_ID"						// item id
	);


	/// <summary>
	/// The number of currencies the pack grants is the count argument, 10 here, not the amount
	/// shown in the name.
	/// </summary>
	public static VirtualCurrencyPack SLOW_ORBIT_10_PACK = new VirtualCurrencyPack(
	    "Slow x 20",						// name
	    "Slow down the orbit’s rotation speed.",						// description
	    "SLOW_ORBIT_10_PACK",					// item id
	    10,									// number of currencies in the pack
	    "SLOW_ORBIT_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"slow_orbit_10", 0.99
		)
	);

	public static VirtualCurrencyPack SLOW_ORBIT_40_PACK = new VirtualCurrencyPack(
	    "Slow x 80",						// name
	    "Slow down the orbit’s rotation speed.",						// description
	    "SLOW_ORBIT_40_PACK",					// item id
	    40,									// number of currencies in the pack
	    "SLOW_ORBIT_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"slow_orbit_40", 2.99
		)
	);

	public static VirtualCurrencyPack SLOW_ORBIT_100_PACK = new VirtualCurrencyPack(
	    "Slow x 200",						// name
	    "Slow down the orbit’s rotation speed.",						// description
	    "SLOW_ORBIT_100_PACK",					// item id
	    100,									// number of currencies in the pack
	    "SLOW_ORBIT_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"slow_orbit_100_", 2.99
		)
	);

	public static VirtualCurrencyPack PLUS_TIME_10_PACK = new VirtualCurrencyPack(
	    "Time x 10",						// name
	    "Increases your prep time by 20 secs.",						// description
	    "PLUS_TIME_10_PACK",						// item id
	    10,									// number of currencies in the pack
	    "PLUS_TIME_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"plus_time_10", 0.99
		)
	);

	public static VirtualCurrencyPack PLUS_TIME_40_PACK = new VirtualCurrencyPack(
	    "Time x 40",						// name
	    "Increases your prep time by 20 secs.",						// description
	    "PLUS_TIME_40_PACK",						// item id
	    40,									// number of currencies in the pack
	    "PLUS_TIME_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"plus_time_10_40", 2.99
		)
	);

	public static VirtualCurrencyPack PLUS_TIME_100_PACK = new VirtualCurrencyPack(
	    "Time x 100",						// name
	    "Increases your prep time by 20 secs.",						// description
	    "PLUS_TIME_100_PACK",						// item id
	    100,									// number of currencies in the pack
	    "PLUS_TIME_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"plus_time_10_100", 2.99
		)
	);

	public static VirtualCurrencyPack INVINCIBLE_5_PACK = new VirtualCurrencyPack(
	    "Invincible x 5",						// name
	    "Get rid of everything in your way.",						// description
	    "INVINCIBLE_5_PACK",						// item id
	    5,									// number of currencies in the pack
	    "INVINCIBLE_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"invincible_marble_5", 0.99
		)
	);

	public static VirtualCurrencyPack INVINCIBLE_20_PACK = new VirtualCurrencyPack(
	    "Invincible x 20",						// name
	    "Get rid of everything in your way.",						// description
	    "INVINCIBLE_20_PACK",						// item id
	    20,									// number of currencies in the pack
	    "INVINCIBLE_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"invincible_marble_20", 2.99
		)
	);

	public static VirtualCurrencyPack INVINCIBLE_50_PACK = new VirtualCurrencyPack(
	    "Invincible x 50",						// name
	    "Get rid of everything in your way.",						// description
	    "INVINCIBLE_50_PACK",						// item id
	    50,									// number of currencies in the pack
	    "INVINCIBLE_ID",							// the currency associated with this pack
	    new PurchaseWithMarket(
			"invincible_marble_50", 5.99
		)
	);


	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[] {SLOW_ORBIT, PLUS_TIME, INVINCIBLE};
	}

	/// <summary>
	/// Returns an empty array rather than null, so callers that enumerate the goods see no items.
	/// </summary>
	public VirtualGood[] GetGoods() {
		return new VirtualGood[] {  };
	}

	/// <summary>
	/// Every pack field must be listed here to be part of the catalog. A field left off this list
	/// is still reachable by GetProductIdFromItemId.
	/// </summary>
	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return new VirtualCurrencyPack[] {
			SLOW_ORBIT_10_PACK, SLOW_ORBIT_40_PACK, SLOW_ORBIT_100_PACK,
			PLUS_TIME_10_PACK, PLUS_TIME_40_PACK, PLUS_TIME_100_PACK,
			INVINCIBLE_5_PACK, INVINCIBLE_20_PACK, INVINCIBLE_50_PACK
		};
	}

	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{};
	}

	private static Dictionary<string, int> ik;

	/// <summary>
	/// The product ids returned here must match the ones passed to PurchaseWithMarket in the pack
	/// fields, character for character, including the trailing underscore on "slow_orbit_100_" and
	/// the "plus_time_10_" prefix on the larger time packs. Unknown item ids return null.
	/// </summary>
	public static string GetProductIdFromItemId(string itemId){

		switch(itemId){

		case "SLOW_ORBIT_10_PACK":
			return "slow_orbit_10";
		case "SLOW_ORBIT_40_PACK":
			return "slow_orbit_40";
		case "SLOW_ORBIT_100_PACK":
			return "slow_orbit_100_";

		case "PLUS_TIME_10_PACK":
			return "plus_time_10";
		case "PLUS_TIME_40_PACK":
			return "plus_time_10_40";
		case "PLUS_TIME_100_PACK":
			return "plus_time_10_100";

		case "INVINCIBLE_5_PACK":
			return "invincible_marble_5";
		case "INVINCIBLE_20_PACK":
			return "invincible_marble_20";
		case "INVINCIBLE_50_PACK":
			return "invincible_marble_50";

		}

		return null;
	}

}
