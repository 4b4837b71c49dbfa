/*
 * Shows a mask texture on the RawImage on the same object. The texture is rendered by a generator
 * that is instantiated from a prefab the first time the generator property is read, for example
 * when a cull shape is added. The generator takes this component's layer, resolution and scale, is
 * placed under the root canvas, and pushes each rebuilt render texture back into the RawImage
 * through its rebuild event. Enabling or disabling this component turns both the RawImage and any
 * existing generator on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MS.UExt;

namespace MS.Tutorial {
   [RequireComponent(typeof(RawImage))]
   /// <summary>动态遮罩</summary>
   public class DynamicMask : MonoBehaviour {
      #region Editor inspector
      [SerializeField]
      [HideInInspector] private GameObject dynamicMaskGeneratorPrefab;
      [LayerField]
      [SerializeField] private int _layer = 0;
      #endregion

      DynamicMaskTextureGenerator _maskGenerator;
      DynamicMaskTextureGenerator maskTextureGenerator {
         get {
            if (_maskGenerator == null) {
               // The generator is created only on first access, so a mask that never receives a
               // cull never creates one.
               _maskGenerator = GameObject.Instantiate(dynamicMaskGeneratorPrefab).GetComponent<DynamicMaskTextureGenerator>();

               _maskGenerator.transform.localScale = Vector3.one;
               // The parent call below passes false for keeping world position, so this offset
               // remains the local position under the canvas.
               _maskGenerator.transform.localPosition = new Vector3(2000, 0, 0);
               _maskGenerator.layer = _layer;
               _maskGenerator.resoution = _resolution;
               _maskGenerator.textureScaler = _textureScaleFactor;
               rawImage.texture = _maskGenerator.texture;

               // This subscription lets later rebuilds, such as after a resolution or scale
               // change, replace the RawImage texture. The assignment above only covers the
               // texture that exists now.
               _maskGenerator.onTextureRebuild += texture => rawImage.texture = texture;
               var c = rawImage.canvas ? rawImage.canvas.rootCanvas : null;
               if (c) {
                  _maskGenerator.transform.SetParent(c.transform ,false);
                  // Scale is set to one again after parenting under the canvas.
                  _maskGenerator.transform.localScale = Vector3.one; 
               } else {
                  Debug.LogWarning("DynamicMask MUST be under a canvas!");
               }
            }
            return _maskGenerator;
         }
      }

      [SerializeField]
      private Vector2Int _resolution = new Vector2Int(480, 854);
      [SerializeField]
      private float _textureScaleFactor = 1;

      public SpriteRenderer AddCull(Sprite sprite, Vector2 position, Vector2 size) {
         return maskTextureGenerator.AddCull(sprite, position, size);
      }
      public void AddCull(GameObject go) {
         maskTextureGenerator.AddCull(go);
      }
      /// <summary>
      /// Reads the field rather than the property, so clearing never instantiates a generator.
      /// </summary>
      public void ClearCulls() {
         if (_maskGenerator)
            _maskGenerator.ClearCulls();
      }

      RawImage  _rawImage;
      public RawImage rawImage {
         get {
            if (!_rawImage)
               _rawImage = GetComponent<RawImage>();
            return _rawImage;
         }
      }

      void OnEnable() {
         rawImage.enabled = true;
         if (_maskGenerator)
            _maskGenerator.gameObject.SetActive(true);
      }
      void OnDisable() {
         rawImage.enabled = false;
         if (_maskGenerator)
            _maskGenerator.gameObject.SetActive(false);
      }
   }
   
}
