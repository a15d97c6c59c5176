/*
 * Groups store items of one currency under a header. Init shows only the matching gold or dynore
 * header and hides both for any other currency. Add reparents an item into the grid.
 */
using UnityEngine;
using DalleNia.UI;
using DalleNia.Shared;
using UnityEngine.UI;
using RentaLia.Client.Commands;
using DalleNia.Server;
using DG.Tweening;
using DalleNia;
using DLC.Purchasing;
using Servers;
using UnityEngine.Purchasing;

public class StoreCurrencyCategory : MonoBehaviour
{
    public GameObject grid;
    public GameObject goldHeader;
    public GameObject dynoreHeader;

    public void Init(Currency currency)
    {
        goldHeader.SetActive(currency == Currency.Gold);
        dynoreHeader.SetActive(currency == Currency.Dynore);
    }

    public void Add(GameObject go)
    {
        go.transform.SetParent(grid.transform);
    }
}
