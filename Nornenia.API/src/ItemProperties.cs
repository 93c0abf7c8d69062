using Nornenia.Unify.Common;

namespace Nornenia.API
{
	/// <summary>
	/// РљРѕР»Р»РµРєС†РёСЏ РїР°СЂР°РјРµС‚СЂРѕРІ РЎР›РЈР–Р•Р‘РќР«РҐ СЃРІРѕР№СЃС‚РІ (СЃРѕСЂС‚РёСЂСѓРµС‚СЃСЏ РЅР° СЃРµСЂРІРµСЂРµ СЃРѕРіР»Р°СЃРЅРѕ СЂРµР·СѓР»СЊС‚Р°С‚РѕРІ РІС‹РїРѕР»РЅРµРЅРёСЏ СЃСЃС‹Р»РѕРє РЅР° СЃРІРѕР№СЃС‚РІР° ala SELECT S_ttt,S_xxx,S_www FROM SOMETAB)
	/// </summary>
	public class ItemProperties : System.Collections.Generic.List<ItemProperty>
	{
		/// <summary>
		/// РЎРѕР·РґР°РЅРёРµ РїСѓСЃС‚РѕР№ РєРѕР»Р»РµРєС†РёРё
		/// </summary>
		public ItemProperties()
		{
		}

		/// <summary>
		/// РЎРѕР·РґР°РЅРёРµ РїСѓСЃС‚РѕР№ РєРѕР»Р»РµРєС†РёРё РЅР° РѕСЃРЅРѕРІРµ РєРѕР»Р»РµРєС†РёРё РёРјСЏ-Р·РЅР°С‡РµРЅРёРµ
		/// </summary>
		public ItemProperties(System.Collections.Generic.Dictionary<string, object> nameValues)
		{
			// Each entry becomes one ItemProperty in the dictionary's enumeration order. A null
			// dictionary throws here.
			foreach (string key in nameValues.Keys)
			{
				ItemProperty itemProperty = new ItemProperty();
				itemProperty.Name = key;
				itemProperty.Value = nameValues[key];
				Add(itemProperty);
			}
		}
	}
}
