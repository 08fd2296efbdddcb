/*
 * Unity component holding an achievement toggle and key; its Start, Update and ModelLoaded hooks
 * do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementManager : MonoBehaviour {
    public bool achievementsActive;

    private void Start() {
    }

    private void Update() {
    }

    public void ModelLoaded() {
    }

    private static readonly string ACV_FIRST_MODEL = "first_model_loaded";
}
