/*
 * Scans every component in the active scene at start, only in the editor and only when
 * DoObjectReferenceScanInEditor is set, and logs an error for each reference-typed public property
 * whose value fails a type check. Start calls checkReferences, which walks each root object and
 * all its descendants, inactive ones included, and passes each component to checkObject.
 * checkObject reads the properties by reflection and, on a mismatch, uses getHierarchy to print
 * the object's path up to the scene root.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Reflection;

public class ObjectReferenceChecker : MonoBehaviour
{
    public bool DoObjectReferenceScanInEditor;

    void Start()
    {
        if (Application.isEditor && DoObjectReferenceScanInEditor)
        {
            checkReferences();
        }
    }

    private void checkReferences()
    {
        List<GameObject> rootGameObjects = new List<GameObject>();
        SceneManager.GetActiveScene().GetRootGameObjects(rootGameObjects);

        for (int i = 0; i < rootGameObjects.Count; i++)
        {
            // Passing true includes inactive descendants, and the result also holds the root's own
            // Transform, so the root's components are checked too.
            Transform[] componentsInChildren = rootGameObjects[i].GetComponentsInChildren<Transform>(true);
            foreach (Transform item in componentsInChildren)
            {
                Component[] components = item.GetComponents(typeof(Component));
                foreach (Component objectToCheck in components)
                {
                    checkObject(objectToCheck);
                }
            }
        }
    }

    private void checkObject(object objectToCheck)
    {
        if (objectToCheck == null)
        {
            return;
        }

        PropertyInfo[] properties = objectToCheck.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (PropertyInfo item in properties)
        {
            // Properties with these names are skipped before their getters run.
            if (item.Name.Equals("renderingDisplaySize") || item.Name.Equals("rolloffFactor") || item.Name.Equals("maxVolume") ||
                item.Name.Equals("minVolume") )
            {
                continue;
            }

            object value;
            // A getter that throws skips only that property, so one failing property does not stop
            // the scan.
            try
            {
                // ReSharper disable once PossibleNullReferenceException
                value = item.GetValue(objectToCheck, null);
            }
            catch (System.Exception)
            {
                continue;
            }

            if (value != null)
            {
                // Only reference-typed properties are compared; value-type properties are never
                // logged.
                if (item.PropertyType.IsValueType == false)
                {
                    // The cast holds because checkReferences passes only components here.
                    Component component = (Component) objectToCheck;
                    string foundGameObjectsReferencedComponent = value.GetType().ToString();
                    // ReSharper disable once AssignNullToNotNullAttribute
                    IntPtr baseToStringPointer = typeof(object).GetMethod("ToString").MethodHandle.GetFunctionPointer();
                    // Builds a delegate from object.ToString's function pointer, bound to value,
                    // and calls it; the resulting string is compared with the runtime type name
                    // below.
                    string propertyExpectedComponent = ((Func<string>) Activator.CreateInstance(typeof(Func<string>), value, baseToStringPointer))();

                    // No error is logged when that string is "null", when it already contains the
                    // runtime type name, or when the runtime type is string, GraphicRaycaster or
                    // RectOffset.
                    if (!propertyExpectedComponent.Equals("null") && !propertyExpectedComponent.Contains(foundGameObjectsReferencedComponent) &&
                        !foundGameObjectsReferencedComponent.Equals("System.String") && !foundGameObjectsReferencedComponent.Equals("UnityEngine.UI.GraphicRaycaster") &&
                        !foundGameObjectsReferencedComponent.Equals("UnityEngine.RectOffset"))
                    {
                        // An editor AnimatorController value is accepted where the string names
                        // the engine's AnimatorController.
                        if (propertyExpectedComponent.Contains("UnityEngine.AnimatorController") && foundGameObjectsReferencedComponent.Contains("UnityEditor.Animations.AnimatorController"))
                        {
                        }
                        else
                        {
                        Debug.LogError("Type mismatch for property \"" + item.Name + "\" in " + getHierarchy(component.gameObject));
                        Debug.LogError("Type mismatch caused by: Expected=\"" + foundGameObjectsReferencedComponent + "\" Got=\"" +
                                       propertyExpectedComponent + "\"");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks up the parents, so Button under Panel under Canvas gives bold "Button  &lt;==  Panel
    /// &lt;==  Canvas"; the walk stops after 1024 levels and logs an error when that cap is
    /// reached.
    /// </summary>
    private string getHierarchy(GameObject targetObject)
    {
        string hierachyThisFar = bold(targetObject.name);
        Transform parent = targetObject.transform.parent;

        int iterations = 0;
        while (parent != null && iterations < 1024)
        {
            hierachyThisFar = hierachyThisFar + "  <==  " + bold(parent.name);
            parent = parent.parent;

            iterations++;
            if (iterations == 1024)
            {
                Debug.LogError("Maximum scene tree depth reached. Aborting.");
            }
        }

        return hierachyThisFar;
    }

    private static string bold(string stringToReturnBold)
    {
        return $"<b>{ stringToReturnBold }</b>";
    }
}
