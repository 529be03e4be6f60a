using UnityEngine;
using UnityEngine.UI;

public class CameraSelectButton : MonoBehaviour {

    public Scene360 Viewer; 
    public int SceneNumber;
    public GameObject ParentUI;
    public CameraList CL; //Used when clicking from a 'lookat'.
    public bool SearchMode;
	public int LookAtID = -1;
    public bool Specific=true;
    /// <summary>
    /// In search mode this builds a path from the current scene to the lookat target, or to this
    /// button's own scene. Otherwise it moves directly unless CameraList marked the button
    /// non-specific.
    /// </summary>
    public void ClickIt(){
		if (SearchMode)
        {
            if(LookAtID==-1) //If it's not selected, we'll pick the one we clicked on.
            {
                // The assignment persists, so later clicks reuse the same target.
                LookAtID = SceneNumber;
            }
            Viewer.enabled = true;
			Viewer.GeneratePath(LookAtID, Viewer.currentScene.ARDIID);
			ParentUI.SetActive(false);

        }
		else
		{
			if(LookAtID==-1 || Specific)
			{
				Viewer.enabled = true;
				Viewer.MoveToScene (SceneNumber, LookAtID);
				ParentUI.SetActive (false);
			}
			else
			{
				// The list stays open because it will be rebuilt from the search reply.
				CL.FindCamerasFor(LookAtID);
			}
        }
    }
}
