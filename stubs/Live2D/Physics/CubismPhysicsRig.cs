// Stand-in for the Live2D Cubism SDK's CubismPhysicsRig (Live2D.Cubism.Framework.Physics): the physics groups read
// from a .physics3.json with their IDs, names and output parameters. The pendulum simulation is not run.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Live2D.Cubism.Framework.Physics
{
    [Serializable]
    public partial class CubismPhysicsRig
    {
        public CubismPhysicsSubRig[] SubRigs = new CubismPhysicsSubRig[0];

        public MonoBehaviour Controller { get; set; }

        public static CubismPhysicsRig FromPhysics3Json(string physics3Json)
        {
            JObject json = JObject.Parse(physics3Json);
            JArray dictionary = json["Meta"]?["PhysicsDictionary"] as JArray ?? new JArray();
            JArray settings = json["PhysicsSettings"] as JArray ?? new JArray();

            return new CubismPhysicsRig
            {
                SubRigs = settings.Select(setting =>
                {
                    string id = (string)setting["Id"];
                    string name = (string)dictionary.FirstOrDefault(d => (string)d["Id"] == id)?["Name"];
                    return new CubismPhysicsSubRig
                    {
                        SubRig_ID = id,
                        SubRig_Name = name,
                        Output = (setting["Output"] as JArray ?? new JArray())
                            .Select(o => new CubismPhysicsOutput { DestinationId = (string)o["Destination"]?["Id"] }).ToArray()
                    };
                }).ToArray()
            };
        }

        public void Initialize()
        {
        }

        public void Evaluate(float deltaTime)
        {
        }

        public void EvaluateLateUpdate(float deltaTime, bool multithreaded)
        {
        }
    }
}
