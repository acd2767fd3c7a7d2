/*
 * Controls how the camera feed is drawn from three saved settings: a feed dropdown, a distortion
 * toggle and a mirror toggle. Start reads their values. Each change updates the cached value,
 * reapplies materials and scale, then passes the change on to its own listeners. The feed index
 * picks the material list, distortion picks the material within it, and mirroring flips the X
 * scale and sets a shader flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraFeedControl : MonoBehaviour
{
    [SerializeField]
    private List<Material> _singleMaterials = new List<Material>();

    private Vector3 _handRenderScale = Vector3.one;

    [SerializeField]
    private List<Material> _dualMaterials = new List<Material>();

    [SerializeField]
    private DropdownControl _cameraFeedGroup;

    [SerializeField]
    private ToggleControl _distortionControl;

    [SerializeField]
    private ToggleControl _cameraMirroredControl;

    /// <summary>
    /// Feed index 1 selects the dual materials and the right-hand feed objects; any other value
    /// selects the single materials.
    /// </summary>
    private int _cameraFeedIndex = 0;
    private int _distortionIndex = 0;
    private int _cameraMirroredValue = 0;

    [SerializeField]
    private List<Renderer> _renderers = new List<Renderer>();
    [SerializeField]
    private GameObject _desktopHandRender = null;

    [SerializeField]
    private GameObject _handFeedRightRenderer = null;

    [SerializeField]
    private GameObject _handFeedRightController = null;

    private Visualizer _visualizer;

    public Action<bool> OnCameraMirroredChange;
    public Action<bool> OnDistortionChange;
    public Action<int> OnCameraFeedChange;

    private void Awake()
    {
        // The controls' values are read in Start, not here, so their own Awake has already
        // restored the saved settings.
        _cameraFeedGroup.OnChangeIndex += OnCameraFeedDropChange;
        _distortionControl.OnChangeValue += OnDistortionToggleChange;
        _cameraMirroredControl.OnChangeValue += OnCameraMirroredToggleChange;
    }

    private void Start()
    {
        _visualizer = FindObjectOfType<Visualizer>();
        _cameraFeedIndex = _cameraFeedGroup.Value;
        _distortionIndex = _distortionControl.Value ? 1 : 0;
        _handRenderScale.x = _cameraMirroredControl.Value ? -1 : 1;
        _cameraMirroredValue = _cameraMirroredControl.Value ? 1 : 0;
        UpdateMaterials();
    }

    private void UpdateMaterials()
    {
        for (int i = 0; i < _renderers.Count; i++)
        {
            if (_renderers[i] != null)
            {
                // The renderer's instance from the previous call is destroyed before it is replaced.
                Destroy(_renderers[i].material);
                _renderers[i].sharedMaterial = GetMaterial();
                // Setting the float through material rather than sharedMaterial gives each
                // renderer its own material instance, so the shared asset is not changed.
                _renderers[i].material.SetFloat("_MirrorImageHorizontally", _cameraMirroredValue);
                // The device ID is set only when a current device exists; otherwise the material
                // keeps its previous ID.
                if (_visualizer != null && _visualizer.leapServiceProvider.CurrentDevice != null)
                {
                    _renderers[i].material.SetFloat("_DeviceID", _visualizer.leapServiceProvider.CurrentDevice.DeviceID);
                }
            }
        }
        _handFeedRightRenderer?.SetActive(_cameraFeedIndex == 1);
        _handFeedRightController?.SetActive(_cameraFeedIndex == 1);

        if (_desktopHandRender != null)
        {
            _desktopHandRender.transform.localScale = _handRenderScale;

        }
    }

    private Material GetMaterial()
    {
        List<Material> materials = (_cameraFeedIndex == 1) ? _dualMaterials : _singleMaterials;
        // For example, a dual feed (index 1) with distortion on returns _dualMaterials[1]. Each
        // list needs at least two entries.
        return materials[_distortionIndex];
    }

    void OnCameraFeedDropChange(int value)
    {
        _cameraFeedIndex = value;
        UpdateMaterials();
        OnCameraFeedChange?.Invoke(value);
    }

    void OnDistortionToggleChange(bool value)
    {
        _distortionIndex = value ? 1 : 0;
        UpdateMaterials();
        OnDistortionChange?.Invoke(value);
    }

    void OnCameraMirroredToggleChange(bool value)
    {
        // When mirrored, scale.x becomes -1, which flips the desktop hand render, and the shader
        // flag becomes 1.
        _handRenderScale.x = _cameraMirroredControl.Value ? -1 : 1;
        
        _cameraMirroredValue = _cameraMirroredControl.Value ? 1 : 0;
        UpdateMaterials();
        OnCameraMirroredChange?.Invoke(value);
    }
}
