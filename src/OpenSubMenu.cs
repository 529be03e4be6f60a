/*
 * Each OpenMenu call creates a copy of SubMenuPrefab under InfoParent.
 */
using UnityEngine;

public class OpenSubMenu : MonoBehaviour
{
    public GameObject SubMenuPrefab;
    public GameObject InfoParent;

    public void OpenMenu()
    {
        Debug.Log("Attempting To Open Sub Menu!");
        GameObject menu = (GameObject)Instantiate(SubMenuPrefab);
        // SetParent keeps the world transform, so the local position, rotation and scale are reset
        // afterwards to put the menu at the parent's origin.
        menu.transform.SetParent(InfoParent.transform);
        menu.transform.localPosition = Vector3.zero;
        menu.transform.localRotation = Quaternion.identity;
        menu.transform.localScale = new Vector3(1, 1, 1);
        menu.SetActive(true);
    }
}
