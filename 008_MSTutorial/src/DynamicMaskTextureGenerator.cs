/*
 * Renders cull shapes into a render texture using a camera whose culling mask is limited to one
 * layer. Callers add sprite or GameObject culls under a root node. Changes to scale or resolution
 * set dirty flags that Update resolves by rebuilding the temporary render texture and raising
 * onTextureRebuild, or by recomputing the camera size and the mask scale. Enabling acquires a
 * fresh texture and disabling releases it back to the temporary pool, so texture reads null after
 * disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MS.UExt;
using MS.CommonUtils;

namespace MS.Tutorial { 
   /// <summary>动态蒙板纹理生成器</summary>
   public class DynamicMaskTextureGenerator : MonoBehaviour {
      #region  Editor inspector 
      [SerializeField]
      private Camera _camera;
      [SerializeField]
      private Material _cullMaterial;
      [LayerField]
      [SerializeField]
      private int _layer;
      [SerializeField]
      private Vector2Int _referenceResolution = new Vector2Int(480, 854);
      [SerializeField]
      private float _textureScaleFactor = 1;
      [SerializeField]
      private Transform _renderNode;
      [SerializeField]
      private SpriteRenderer _mask;
      [SerializeField]
      private Transform _cullItemsRoot;
      #endregion 

      public event UnityAction<RenderTexture> onTextureRebuild;

      /// <summary>
      /// Set by changes to scale or resolution and cleared by RebuildRenderTexture, so Update
      /// rebuilds at most once per frame.
      /// </summary>
      bool _isRenderTextureSizeDirty;
      /// <summary>
      /// Set in Start and on resolution changes, and cleared by ConfigResolution.
      /// </summary>
      bool _resolutionDirty;
      void Start() {
         // The camera aspect follows the screen, not the reference resolution.
         _camera.aspect = Screen.width * 1.0f / Screen.height;

         ConfigCameraLayer();
         _resolutionDirty = true;
      }

      #region  Properties
      public int layer {
         get { return _layer; }
         set {
            _layer = value;
            ConfigCameraLayer();
            UpdateObjectsLayer();
         }
      }
      void UpdateObjectsLayer() {
         _mask.gameObject.layer = _layer;
      }
      public float textureScaler {
         get { return _textureScaleFactor; }
         set {
            // Negative scales are clamped to 0, and assigning the current value queues no rebuild.
            if (value < 0)
               value = 0;

            if (_textureScaleFactor != value) {
               _textureScaleFactor = value;
               _isRenderTextureSizeDirty = true;
            }
         }
      }
      public Vector2Int resoution {
         get {return _referenceResolution; }
         set {
            if (_referenceResolution == value) {
               return;
            }
            _referenceResolution = value;
            _resolutionDirty = true;
            _isRenderTextureSizeDirty = true;
         } 
      }
      #endregion 

      List<GameObject> _cullItems = new List<GameObject>();

      /// <summary>
      /// localSize is the wanted size in local units. Example: a 100x50 px sprite at 100 pixels per
      /// unit has an original size of 1x0.5, so a localSize of (200,100) gives a scale of
      /// (200,200,1).
      /// </summary>
      public SpriteRenderer AddCull(Sprite sprite, Vector2 localPosition, Vector2 localSize) {
         var go = new GameObject("CullItem");
         var spriteRenderer = go.AddComponent<SpriteRenderer>();
         spriteRenderer.transform.SetParent(_cullItemsRoot, false);
         spriteRenderer.sprite = sprite;
         spriteRenderer.transform.localPosition = localPosition;
         var originalSize = sprite.rect.size / sprite.pixelsPerUnit;
         spriteRenderer.transform.localScale = new Vector3(localSize.x / originalSize.x, localSize.y / originalSize.y, 1);
         spriteRenderer.gameObject.layer = _layer;
         // The cull material is what the camera draws into the mask.
         spriteRenderer.sharedMaterial = _cullMaterial;

         _cullItems.Add(spriteRenderer.gameObject);

         return spriteRenderer;
      }
      public void AddCull(GameObject go) {
         // Passing true keeps the object's world position while it moves under the cull root.
         go.transform.SetParent(_cullItemsRoot, true);
         go.SetLayerRecursively(_layer);
         _cullItems.Add(go);
      }


      public void ClearCulls() {
         foreach(var i in _cullItems) {
            // Destroys every tracked item, including GameObjects that callers passed in.
            Destroy(i.gameObject);
         }
         _cullItems.Clear();
      }

      public Texture  texture {
         get { return _camera.targetTexture; }
      }

      #region  Methods Impl
      void ConfigCameraLayer() {
         if (_camera != null) {
            // The culling mask is a bit mask: layer 5 gives 1<<5 = 32, so the camera draws only
            // that layer.
            _camera.cullingMask = 1 << _layer;
         }
      }
      void ConfigResolution() {
         _resolutionDirty = false;
         // Orthographic size is half the visible height, so the reference height, scaled by the
         // lossy scale, fills the view.
         _camera.orthographicSize = _referenceResolution.y * transform.lossyScale.y / 2;

         if (_mask) {
            var scrAspect = Screen.width * 1.0f / Screen.height;
            // The mask covers the larger of the reference size and the screen's aspect. Example:
            // with a reference of 480x854 on a 1080x1920 screen (aspect 0.5625), x = max(480,
            // 480.375) = 480.375 and y = max(853.33, 854) = 854.
            var x = Mathf.Max(_referenceResolution.x, _referenceResolution.y * scrAspect);
            var y = Mathf.Max(_referenceResolution.x / scrAspect, _referenceResolution.y);
            _mask.transform.localScale = new Vector3(x,y,1);
         }
      }
      void ReleaseRenderTexture() {
         if (_camera.targetTexture) {
            var tex = _camera.targetTexture;
            _camera.targetTexture = null;
            // The texture came from GetTemporary, so it goes back to the temporary pool after the
            // camera target is cleared.
            RenderTexture.ReleaseTemporary(tex);
         }
      }
      void RebuildRenderTexture() {
         ReleaseRenderTexture();

         if (_textureScaleFactor < 0)
            _textureScaleFactor = 0;

         // Size is the reference size times the scale, truncated: 480x854 at scale 0.5 gives
         // 240x427.
         var tex = RenderTexture.GetTemporary((int)(_referenceResolution.x * _textureScaleFactor), (int)(_referenceResolution.y * _textureScaleFactor) );
         _camera.targetTexture = tex;

         _isRenderTextureSizeDirty = false;

         // Subscribers, such as DynamicMask's RawImage, receive each new texture.
         if (onTextureRebuild != null) {
            onTextureRebuild(tex);
         }
      }
      void EnableCamera() {
         _camera.enabled = true;
         RebuildRenderTexture();
      }
      void DisableCamera() {
         ReleaseRenderTexture();
         _camera.enabled = false;
      }
      void OnEnable() {
         // Enabling the camera rebuilds the texture, and the resolution is then applied at once
         // rather than waiting for Update.
         EnableCamera();

         //设置相机
         ConfigResolution();
      }
      void OnDisable() {
         DisableCamera();
      }
      void OnValidate() {
         if (_camera != null) {
            _camera.cullingMask = 1 << _layer;
         }

         // Re-runs enable or disable after inspector edits, so the camera and texture reflect the
         // new values.
         if (enabled) {  
            OnEnable();
         }
         else {
            OnDisable();
         }
      }
      void Update() {
         // The texture rebuild runs before the resolution config, and each step is skipped while
         // its flag is clear.
         if (_isRenderTextureSizeDirty) {
            RebuildRenderTexture();
         }
         if (_resolutionDirty) {
            ConfigResolution();
         }
      }
      #endregion 
   }

}
