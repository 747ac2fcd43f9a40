using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Content of the shop's pack list. setData makes one row per ListItemData from itemPrefab, under
/// this object and named by its productId; the row's children NameLabel (UILabel), ItemSprite
/// (UISprite), PriceLabel (UILabel) and BuyButton (UIButton) are filled in, and the buy button
/// calls shopManager.OnBuyButtonClicked with the row's productId. setData again replaces the rows.
/// </summary>
public class AdvenceListContent : MonoBehaviour {

	public GameObject itemPrefab;
	public ItemShopManager shopManager;
	public float rowHeight = 150f;

	private List<GameObject> rows = new List<GameObject>();

	public void setData(List<object> dataList) {
		// Old rows are hidden at once and destroyed at the end of the frame.
		for (int i = 0; i < rows.Count; i++) {
			rows[i].SetActive(false);
			Destroy(rows[i]);
		}
		rows.Clear();

		for (int i = 0; i < dataList.Count; i++) {
			ListItemData data = (ListItemData)dataList[i];
			GameObject row = (GameObject)Instantiate(itemPrefab);
			row.name = data.productId;
			row.transform.parent = transform;
			row.transform.localPosition = new Vector3(0f, -i * rowHeight, 0f);
			row.transform.localScale = Vector3.one;

			row.transform.FindChild("NameLabel").GetComponent<UILabel>().text = data.displayName;
			row.transform.FindChild("ItemSprite").GetComponent<UISprite>().spriteName = data.spriteName;
			row.transform.FindChild("PriceLabel").GetComponent<UILabel>().text = data.price;

			EventDelegate buy = new EventDelegate(shopManager, "OnBuyButtonClicked");
			buy.parameters[0].value = data.productId;
			row.transform.FindChild("BuyButton").GetComponent<UIButton>().onClick = new List<EventDelegate> { buy };

			rows.Add(row);
		}
	}
}
