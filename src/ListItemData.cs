/// <summary>
/// One row of the shop's pack list: what AdvenceListContent shows and the product its buy button buys.
/// </summary>
public class ListItemData {
	public string displayName;
	public string spriteName;
	public string price;
	public string productId;

	public ListItemData(string displayName, string spriteName, string price, string productId) {
		this.displayName = displayName;
		this.spriteName = spriteName;
		this.price = price;
		this.productId = productId;
	}
}
