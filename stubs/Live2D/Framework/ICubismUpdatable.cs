// Stand-in for the Live2D Cubism SDK's ICubismUpdatable (Live2D.Cubism.Framework): a component the update controller runs.
namespace Live2D.Cubism.Framework
{
    public interface ICubismUpdatable
    {
        int ExecutionOrder { get; }

        bool NeedsUpdateOnEditing { get; }

        bool HasUpdateController { get; set; }

        void OnLateUpdate();
    }
}
