using UnityEngine;

/// <summary>
/// Shield UV animation.
/// </summary>
public class ShieldUvAnimation : MonoBehaviour
{
    #region Public members

    /// <summary>
    /// The game object containing the material.
    /// </summary>
    public GameObject shield;

    /// <summary>
    /// The animation speed.
    /// </summary>
    public float speed;

    #endregion

    #region Private members

    /// <summary>
    /// The material.
    /// </summary>
    private Material mMaterial;

    /// <summary>
    /// The time.
    /// </summary>
    private float mTime;

    #endregion

    #region MonoBehaviour's methods

    /// <summary>
    /// At the start of the scene...
    /// </summary>
    private void Start()
    {
        // Accessing .material gives this renderer its own material instance, so other objects
        // sharing the material are not animated.
        mMaterial = shield.renderer.material;
        mTime = 0.0f;
    }

    /// <summary>
    /// At update...
    /// </summary>
    private void Update()
    {
        mTime += Time.deltaTime * speed;
        // Repeat wraps the offset into [0, 1), so mTime 2.3 gives 0.3, and a negative speed also
        // stays in range.
        mMaterial.SetFloat("_Offset", Mathf.Repeat(mTime, 1.0f));
    }

    #endregion
}
