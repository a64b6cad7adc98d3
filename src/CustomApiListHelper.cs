/*
 * Finds API types in plugin assemblies and builds a CustomApiList of GET, POST and scheduled
 * methods, keyed by lower-cased type name and then lower-cased method name. GetApiList first asks
 * a throwaway AppDomain (GetDllListWorker) which DLLs hold a ForguncyApi type. It then loads each
 * of those DLLs with an AssemblyLoader and scans its exported types through AddAssembly.
 * GetApiListInNewDomain runs that whole scan inside another temporary AppDomain through
 * GetCustomApiListWorker and turns the result into display strings. Both temporary domains are
 * unloaded in finally blocks, so assemblies loaded for probing do not stay loaded in the calling
 * domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GrapeCity.Forguncy.ServerApi;

namespace CommonUtilities
{
    public class CustomApiListHelper
    {
        /// <summary>
        /// For every entry in paths, a separate DLL list and a separate loader are built, and all
        /// results go into one shared CustomApiList. Because AddAssembly skips type names already
        /// present, a type found under an earlier path wins over a same-named type found under a
        /// later one.
        /// </summary>
        public static CustomApiList GetApiList(List<string> paths, bool cacheMethodInfo = true, string searchPath = null)
        {
            CustomApiList apiList = new CustomApiList();
            foreach (string path in paths)
            {
                List<string> dllPaths = GetDllList(path);
                AssemblyLoader loader = new AssemblyLoader();
                // References are resolved from the scanned path first and then from searchPath
                // when one is given.
                var pathList = new List<string> { path };
                if (searchPath != null)
                {
                    pathList.Add(searchPath);
                }
                loader.ReferenceSearchPath = pathList;
                foreach (string dllPath in dllPaths)
                {
                    try
                    {
                        AddAssembly(loader.LoadAssembly(dllPath), apiList, cacheMethodInfo);
                    }
                    catch (Exception ex)
                    {
                        TraceHelper.TraceException(ex, null, "GetApiList");
                        // The failure is traced and then rethrown, so one DLL that fails to load
                        // or scan aborts the whole call and nothing is returned.
                        throw;
                    }
                }
            }
            return apiList;
        }

        /// <summary>
        /// The three out lists are assigned before any work starts, so they are empty rather than
        /// unset if the worker throws. GET and POST entries come out as "type/method" in lower
        /// case; for example, a type OrderApi with a method List gives "orderapi/list".
        /// </summary>
        public static void GetApiListInNewDomain(string path,string referSearchPath,out List<string> getApis, out List<string> postApis, out List<string> scheduleApis)
        {
            getApis = new List<string>();
            postApis = new List<string>();
            scheduleApis = new List<string>();
            AppDomainSetup domaininfo = new AppDomainSetup();
            domaininfo.ApplicationBase = Path.GetFullPath(".");
            AppDomain domain = AppDomain.CreateDomain("GetApiListInNewDomain", null, domaininfo);
            try
            {
                AssemblyResolveHelper.Resolve(domain);
                // The worker is created inside the new domain, and the calls below are made
                // through a proxy. The worker calls GetApiList with cacheMethodInfo false, so the
                // returned list holds null in place of each GET and POST MethodInfo.
                GetCustomApiListWorker worker = domain.CreateInstanceAndUnwrap(typeof(GetCustomApiListWorker).Assembly.FullName, typeof(GetCustomApiListWorker).FullName) as GetCustomApiListWorker;
                worker.DLLPath = path;
                CustomApiList list = worker.GetCustomApiList(referSearchPath);
                initApiString(getApis, list.GetMethods);
                initApiString(postApis, list.PostMethods);
                initScheduleApiString(scheduleApis, list.SchedulaMethods);
            }
            finally
            {
                // This runs even when the scan throws, so the domain and the DLLs it loaded are
                // always released.
                AppDomain.Unload(domain);
            }

        }

        /// <summary>
        /// Writes one line per scheduled method. The type name is not part of the line, so two
        /// types with a method of the same name give two lines that cannot be told apart.
        /// </summary>
        private static void initScheduleApiString(List<string> scheduleApis, Dictionary<string, Dictionary<string, SchedulaInfo>> scheduleMethods)
        {
            foreach (var typeMethods in scheduleMethods)
            {
                foreach (var methodInfo in typeMethods.Value)
                {
                    SchedulaInfo info = methodInfo.Value;
                    // An entry flagged invalid gets only the interval error message with its
                    // method name, and its start time and interval are not shown.
                    if (!info.IsValid)
                    {
                        scheduleApis.Add(string.Format(Forguncy.Properties.Resources.CustomApi_ScheduleApi_ErrorInterval, methodInfo.Key));
                        continue;
                    }
                    string startWhen = info.StartWhen.ToString();
                    // The server-start text replaces the formatted StartWhen whenever the flag is
                    // set, whatever StartWhen holds.
                    if (info.StartWhenServerStart)
                    {
                        startWhen = Forguncy.Properties.Resources.CustomApi_ScheduleApi_StartWhenServerStart;
                    }
                    scheduleApis.Add(string.Format(Forguncy.Properties.Resources.CustomApi_ScheduleApi_StringFormat, methodInfo.Key, startWhen, info.Interval.ToString()));
                }

            }
        }

        /// <summary>
        /// Flattens the nested type-to-method dictionary into "type/method" strings; the dictionary
        /// values, which may be null, are not read.
        /// </summary>
        private static void initApiString(List<string> getApis, Dictionary<string, Dictionary<string, MethodInfo>> methods)
        {
            foreach (var typeMethods in methods)
            {
                foreach (var methodInfo in typeMethods.Value)
                {
                    getApis.Add(string.Format(@"{0}/{1}", typeMethods.Key, methodInfo.Key));
                }
            }
        }


        /// <summary>
        /// A type is kept only if it is assignable to ForguncyApi and Activator.CreateInstance
        /// succeeds on it; the instance is a test and is thrown away. A type whose construction
        /// throws, or that has no public parameterless constructor, is skipped without any trace.
        /// </summary>
        private static void AddAssembly(Assembly assembly, CustomApiList apiList, bool cacheMethodInfo)
        {
            TraceHelper.Write("AddAssembly");
            Type[] types = assembly.GetExportedTypes();

            foreach (Type type in types)
            {
                // 只处理继续这个接口的类
                if (typeof(ForguncyApi).IsAssignableFrom(type))
                {
                    try
                    {
                        Activator.CreateInstance(type);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // The lower-cased name is the key, so types differing only in case, or sharing
                    // a name across namespaces or assemblies, collide, and only the first one has
                    // its methods registered.
                    if (apiList.Types.ContainsKey(type.Name.ToLower()) == false)
                    {
                        apiList.Types.Add(type.Name.ToLower(), type);
                        // GetMethods returns public methods, inherited ones included. A method
                        // carrying several of the three attributes is added to every matching
                        // table.
                        foreach (MethodInfo method in type.GetMethods())
                        {
                            if (method.CustomAttributes != null)
                            {
                                bool isGetMethod = method.GetCustomAttribute(typeof(GetAttribute)) != null;
                                bool isPostMethod = method.GetCustomAttribute(typeof(PostAttribute)) != null;
                                bool isSchedulaMethod = method.GetCustomAttribute(typeof(ScheduleApiAttribute)) != null;
                                if (isGetMethod || isPostMethod || isSchedulaMethod)
                                {
                                    var parameters = method.GetParameters();
                                    // Only parameterless, non-generic methods qualify; a method
                                    // with any parameters is silently left out even if it carries
                                    // an attribute.
                                    if (parameters == null || parameters.Length == 0)
                                    {
                                        if (method.ContainsGenericParameters == false)
                                        {
                                            if (isSchedulaMethod)
                                            {
                                                TraceHelper.Write("AddAssembly  isSchedule");
                                                AddScheduleMethodCache(apiList.SchedulaMethods, type.Name, method, cacheMethodInfo);
                                            }
                                            if (isGetMethod)
                                            {
                                                AddMethodCache(apiList.GetMethods, type.Name, method, cacheMethodInfo);
                                            }
                                            if (isPostMethod)
                                            {
                                                AddMethodCache(apiList.PostMethods, type.Name, method, cacheMethodInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The per-type dictionary is created on first use. The first method for each lower-cased
        /// name is kept, so "Run" and "run" on one type keep whichever GetMethods returns first.
        /// With cacheMethodInfo false, the key is still recorded with a null value, which is enough
        /// for listing names but not for invoking.
        /// </summary>
        private static void AddMethodCache(Dictionary<string, Dictionary<string, MethodInfo>> methods, string typeName, MethodInfo method, bool cacheMethodInfo)
        {
            typeName = typeName.ToLower();
            var methodName = method.Name.ToLower();
            Dictionary<string, MethodInfo> apiMethods;
            if (!methods.TryGetValue(typeName, out apiMethods))
            {
                apiMethods = new Dictionary<string, MethodInfo>();
                methods[typeName] = apiMethods;
            }
            if (!apiMethods.ContainsKey(methodName))
            {
                if (cacheMethodInfo)
                {
                    apiMethods.Add(methodName, method);
                }
                else
                {
                    apiMethods.Add(methodName, null);
                }
            }
        }

        /// <summary>
        /// Copies Interval, StartWhen, StartWhenServerStart and IsValid from the
        /// ScheduleApiAttribute into a new SchedulaInfo. The MethodInfo is stored only when
        /// cacheMethodInfo is true, and the same first-name-wins rule applies as for GET and POST.
        /// </summary>
        private static void AddScheduleMethodCache(Dictionary<string, Dictionary<string, SchedulaInfo>> methods, string typeName, MethodInfo method, bool cacheMethodInfo)
        {
            TraceHelper.Write("AddScheduleMethodCache");
            typeName = typeName.ToLower();
            var methodName = method.Name.ToLower();
            Dictionary<string, SchedulaInfo> apiMethods;
            if (!methods.TryGetValue(typeName, out apiMethods))
            {
                apiMethods = new Dictionary<string, SchedulaInfo>();
                methods[typeName] = apiMethods;
            }
            if (!apiMethods.ContainsKey(methodName))
            {
                SchedulaInfo schedulaInfo = new SchedulaInfo();
                var attribute = method.GetCustomAttribute<ScheduleApiAttribute>();
                schedulaInfo.Interval = attribute.Interval;
                schedulaInfo.StartWhen = attribute.StartWhen;
                schedulaInfo.StartWhenServerStart = attribute.StartWhenServerStart;
                schedulaInfo.IsValid = attribute.IsValid;
                if (cacheMethodInfo)
                {
                    schedulaInfo.Method = method;
                }
                TraceHelper.Write(methodName + "AddScheduleMethodCache" + JsonUtilities.GetJsonString(schedulaInfo, true));
                apiMethods.Add(methodName, schedulaInfo);
            }
        }

        /// <summary>
        /// Probing happens in its own domain because Assembly.LoadFrom in the worker would
        /// otherwise load every candidate DLL into the calling domain for good. Only the file paths
        /// come back through the proxy.
        /// </summary>
        private static List<string> GetDllList(string path)
        {
            List<string> list = null;
            AppDomainSetup domaininfo = new AppDomainSetup();
            domaininfo.ApplicationBase = Path.GetFullPath(".");
            AppDomain domain = AppDomain.CreateDomain("GetDllList", null, domaininfo);
            try
            {
                AssemblyResolveHelper.Resolve(domain);
                GetDllListWorker worker = domain.CreateInstanceAndUnwrap(typeof(GetDllListWorker).Assembly.FullName, typeof(GetDllListWorker).FullName) as GetDllListWorker;
                worker.DLLPath = path;
                list = worker.GetDllList();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            return list;
        }

        /// <summary>
        /// Lives in the temporary domain created by GetApiListInNewDomain and runs the full
        /// GetApiList there for a single path.
        /// </summary>
        private class GetCustomApiListWorker : MarshalByRefObject
        {
            public string DLLPath { get; set; }

            public CustomApiList GetCustomApiList(string referSearchPath)
            {
                return GetApiList(new List<string>() { DLLPath }, false, referSearchPath);
            }
        }

        // 传入的路径可能是文件夹，也可能是具体的dll文件
        private class GetDllListWorker : MarshalByRefObject
        {
            public string DLLPath { get; set; }

            /// <summary>
            /// A folder contributes only its top-level *.dll files, since GetFiles is called
            /// without a recursive option. An existing file is taken as is, whatever its extension,
            /// and a path that does not exist yields an empty list. A file is kept as soon as one
            /// of its types is assignable to ForguncyApi. Unlike GetApiList, a file that fails to
            /// load is traced and skipped instead of aborting the call.
            /// </summary>
            public List<string> GetDllList()
            {
                string[] filePaths = new string[] { };

                if (Directory.Exists(DLLPath))
                {
                    filePaths = Directory.GetFiles(DLLPath, @"*.dll");
                }
                else if (File.Exists(DLLPath))
                {
                    filePaths = new string[] { DLLPath };
                }

                List<string> result = new List<string>();
                foreach (var filePath in filePaths)
                {
                    try
                    {
                        Type[] types = AssemblyHelper.GetTypes(Assembly.LoadFrom(filePath));
                        foreach (var type in types)
                        {
                            if (typeof(ForguncyApi).IsAssignableFrom(type))
                            {
                                result.Add(filePath);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceHelper.Write("Load Assembly:" + filePath);
                        TraceHelper.TraceException(ex, null, "GetDllList");
                    }
                }

                return result;
            }
        }

    }
}
