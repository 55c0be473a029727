// Stand-in for the Firebase Unity SDK's core (Firebase.FirebaseApp): dependencies are always available.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        public static FirebaseApp DefaultInstance => defaultInstance ?? (defaultInstance = new FirebaseApp());

        public static DependencyTask CheckAndFixDependenciesAsync()
        {
            return new DependencyTask();
        }
    }

    /// <summary>
    /// The completed Task&lt;DependencyStatus&gt; of the check. Its ContinueWith runs the continuation on the
    /// engine's next frame instead of on a pool thread, so the simulation stays single-threaded and repeatable.
    /// </summary>
    public sealed class DependencyTask : Task<DependencyStatus>
    {
        internal DependencyTask() : base(() => DependencyStatus.Available)
        {
            RunSynchronously();
        }

        public new Task ContinueWith(Action<Task<DependencyStatus>> continuationAction)
        {
            var done = new TaskCompletionSource<bool>();
            EngineHost.After(0, () =>
            {
                try
                {
                    continuationAction(this);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
