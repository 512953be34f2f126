using Cursor3D;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The 3D cursor: Cursor3D_Drawer with its camera, the cursor objects the play scenes pick by
    /// name (in front of the camera), and the screen-sized RawImage on its own canvas, above the
    /// system canvas, that shows the camera's RenderTexture. The image starts hidden; the drawer
    /// shows it while a cursor object is chosen.
    /// </summary>
    static partial void ComposeCursor3D(Transform root, Transform canvas)
    {
        var drawerObject = new GameObject("Cursor3D");
        drawerObject.transform.SetParent(root, false);

        var cameraObject = new GameObject("Cursor3D_Camera");
        cameraObject.transform.SetParent(drawerObject.transform, false);
        cameraObject.transform.position = new Vector3(0f, 0f, -1000f);
        var camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = Color.clear;
        camera.farClipPlane = 3000f;
        camera.depth = 10f;

        // Eighth note (keyboard, chord sequencer), pick (guitar), sticks (rhythm play), hand
        // (theremin, rhythm machine): blank meshes named after the models.
        var names = new[] { "eighth_note", "GuitarPick", "DrumSticks", "hand_v1_FINAL" };
        var objects = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            var obj = new GameObject(names[i]);
            obj.transform.SetParent(cameraObject.transform, false);
            obj.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = names[i] };
            obj.AddComponent<MeshRenderer>();
            objects[i] = obj;
        }

        var cursorCanvas = Compose.Canvas("Cursor3DCanvas", 500, root);
        var image = Compose.UI("Cursor3D_Image", cursorCanvas.transform, 0, 0, Screen.width, Screen.height).AddComponent<RawImage>();
        image.raycastTarget = false;
        image.gameObject.SetActive(false);

        drawerObject.AddComponent<Cursor3D_Drawer>()
            .Set("cursor3D_Objects", objects)
            .Set("cursor3D_Camera", camera)
            .Set("cursor3D_ImageRect", (RectTransform)image.transform)
            .Set("cursor3D_Image", image)
            .Set("canvas", cursorCanvas.GetComponent<Canvas>());
    }
}
