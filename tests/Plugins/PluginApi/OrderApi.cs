/*
 * Declares ForguncyApi subclasses whose methods carry Get, Post and ScheduleApi attributes in
 * varied forms: both verbs, schedule strings including "abc" and zero, a parameter, a generic
 * method and an unmarked method. There is also a class not derived from ForguncyApi and one
 * without a parameterless constructor. List returns PluginRef.Shared's name.
 */
using GrapeCity.Forguncy.ServerApi;

namespace PluginApi
{
    public class OrderApi : ForguncyApi
    {
        [Get]
        public string List() => PluginRef.Shared.Name();

        [Post]
        public void Save() { }

        [Get, Post]
        public void Both() { }

        [ScheduleApi("01:00:00")]
        public void Hourly() { }

        [ScheduleApi("1.00:00:00", "08:15:00")]
        public void Daily() { }

        [ScheduleApi("abc")]
        public void Bad() { }

        [ScheduleApi("00:00:00")]
        public void Zero() { }

        [Get]
        public void WithParameter(int id) { }

        [Get]
        public void Generic<T>() { }

        public void NotMarked() { }
    }

    public class NoApi
    {
        [Get]
        public void Get() { }
    }

    public class NoDefaultConstructorApi : ForguncyApi
    {
        public NoDefaultConstructorApi(int id) { }

        [Get]
        public void Get() { }
    }
}
