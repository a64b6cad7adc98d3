/*
 * Opens a TCP port in the host firewall. On Unix it reads the system version file and runs ufw
 * when the file mentions ubuntu; otherwise it runs firewall-cmd to add a permanent rule and then
 * reloads. On Windows it goes through the COM firewall policy, updating the rule with the given
 * name or adding a new one. Most failures are either traced or silently swallowed, so callers
 * usually get no error.
 */
using System;
using System.Diagnostics;
using System.IO;
using NetFwTypeLib;
namespace CommonUtilities
{
    /// <summary>
    /// 防火墙管理类
    /// </summary>
    public static class INetFwManger
    {
        /// <summary>
        /// 配置防火墙
        /// </summary>
        public static void SetFireWallRules(string name, int port)
        {
            // Any platform reported as Unix takes the Linux path; every other platform is treated
            // as Windows.
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                NetFwAddPortsLinux(name, port);
                return;
            }
            NetFwAddPortsWindws(name, port);
        }
        /// <summary>
        /// 配置Linux防火墙
        /// </summary>
        public static void NetFwAddPortsLinux(string name, int port)
        {
            // Without the version file nothing is changed.
            if (File.Exists(SystemConfigDef.ForguncySystemVersionFile))
            {
                try
                {

                    // Case-insensitive check for ubuntu anywhere in the file text.
                    if (File.ReadAllText(SystemConfigDef.ForguncySystemVersionFile).Trim().ToLower().Contains("ubuntu"))
                    {
                        Console.WriteLine($"set ubunto ufw {port}");
                        // Blocks until ufw exits; the exit code is not read.
                        Process process = Process.Start(new ProcessStartInfo("ufw", $"allow {port}/tcp")
                        {
                            RedirectStandardOutput = false,
                            CreateNoWindow = true,
                        });
                        process.WaitForExit();
                    }
                    else
                    {
                        Console.WriteLine($"set firewall-cmd {port}");
                        // A --permanent rule reaches the running firewall only after the reload
                        // below, so these two commands must stay in this order.
                        Process process = Process.Start(new ProcessStartInfo("firewall-cmd", $"--zone=public --add-port={port}/tcp --permanent")
                        {
                            RedirectStandardOutput = false,
                            CreateNoWindow = true,
                        });
                        process.WaitForExit();
                        process = Process.Start(new ProcessStartInfo("firewall-cmd", "--reload")
                        {
                            RedirectStandardOutput = false,
                            CreateNoWindow = true,
                        });
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    TraceHelper.TraceException(ex);
                }
            }
        }

        public static void NetFwAddPortsWindws(string name, int port)
        {
            // The policy object is created outside any try, so a failure here reaches the caller.
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            INetFwRule firewallRule = null;
            try
            {
                // A lookup that throws for an unknown name leaves the rule null, which leads to
                // creating a new one.
                firewallRule = fwPolicy2.Rules.Item(name);
            }
            catch
            {
            }

            if (firewallRule != null)
            {
                try
                {
                    // An existing rule with the same name is reconfigured for this port instead of
                    // being duplicated.
                    SetRoleProperty(name, port, firewallRule);
                }
                catch
                {

                }
                return;
            }

            // A new rule is fully configured before it is added to the policy.
            firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

            try
            {
                SetRoleProperty(name, port, firewallRule);
                fwPolicy2.Rules.Add(firewallRule);
            }
            catch
            {

            }
        }

        private static void SetRoleProperty(string name, int port, INetFwRule firewallRule)
        {
            firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            firewallRule.Description = name;
            firewallRule.Enabled = true;
            firewallRule.InterfaceTypes = "All";
            // int.MaxValue sets every profile bit, so the rule applies in all firewall profiles.
            firewallRule.Profiles = int.MaxValue;
            firewallRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            firewallRule.LocalPorts = port.ToString();
            firewallRule.Name = name;
        }
    }
}
