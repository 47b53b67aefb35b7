/*
 * Manages Windows Firewall rules through the COM firewall objects HNetCfg.FwPolicy2 and
 * HNetCfg.FWRule. ConfigureCyraRel names an inbound rule after the application title and checks
 * for it with CheckHasRule. An existing rule is removed with RemoveRule only when recreation is
 * forced, and then a TCP FirewallRule for a fixed list of local ports is passed to AddRule, which
 * copies it field by field into an INetFwRule. The Get* helpers translate the program's enums into
 * COM values and throw on anything they do not list. Rule names are compared case-insensitively
 * using the current culture.
 */
namespace CyraRel
{
    using CyraRel.Models;
    using CyraRel.Utils;
    using NetFwTypeLib;
    using System;

    public static class UtilsFirewall
    {
        public static void ConfigureCyraRel(bool forceRecreate = false)
        {
            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

            string ruleName = appGlobalConfiguration.APPLICATION_TITLE;

            string ruleDescription = $"Libera acesso para o {appGlobalConfiguration.APPLICATION_TITLE}";

            // The rule is identified by name alone, so a rule with that name counts as existing
            // whatever its settings.
            bool ruleExists = CheckHasRule(ruleName);

            // se já existe a regra e não foi forçado a recriar, não faz nada
            if (ruleExists && !forceRecreate)
                return;

            // se já existe remove primeiro
            if (ruleExists)
                RemoveRule(ruleName);

            // The port list is one comma-separated string passed to LocalPorts as is. Changing it
            // reaches machines that already have the rule only when this method runs with
            // forceRecreate true.
            FirewallRule configuration = new FirewallRule
            {
                Direction = FirewallRuleDirections.In,
                Name = ruleName,
                Description = ruleDescription,
                Protocol = FirewallRuleProtocols.Tcp,
                LocalPortsRange = "9002,9003,10323,10324,11428,11429"
            };

            AddRule(configuration);

            Log.WriteInformation($"Permissão adicionada no Firewall do Windows com sucesso -- {ruleName}");
        }

        public static void AddRule(FirewallRule configuration)
        {
            // The COM rule object is filled first and registered only at the end, so any
            // ArgumentException below leaves the firewall unchanged.
            INetFwRule rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

            // GetAction throws for anything but Allow or Block, before the name is even checked.
            rule.Action = GetAction(configuration.Action);

            if (string.IsNullOrEmpty(configuration.Name))
                throw new ArgumentException("Invalid name");

            rule.Name = configuration.Name;

            if (!string.IsNullOrEmpty(configuration.Description))
                rule.Description = configuration.Description;

            if (configuration.Direction == FirewallRuleDirections.None)
                throw new ArgumentException("Invalid Direction");

            rule.Direction = GetDirection(configuration.Direction);

            rule.Protocol = (int)GetProtocol(configuration.Protocol);

            if (!string.IsNullOrEmpty(configuration.ApplicationPath))
                rule.ApplicationName = configuration.ApplicationPath;

            // Port ranges require Tcp or Udp, so Any combined with either range throws.
            if (!string.IsNullOrEmpty(configuration.LocalPortsRange) || !string.IsNullOrEmpty(configuration.RemotePortsRange))
            {
                if (configuration.Protocol == FirewallRuleProtocols.Any)
                    throw new ArgumentException("Protocol required");

                if (!string.IsNullOrEmpty(configuration.LocalPortsRange))
                    rule.LocalPorts = configuration.LocalPortsRange;

                if (!string.IsNullOrEmpty(configuration.RemotePortsRange))
                    rule.RemotePorts = configuration.RemotePortsRange;
            }

            rule.InterfaceTypes = GetInterfaceType(configuration.InterfaceType);

            rule.Enabled = true;

            INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            // Adding to the policy's Rules collection is what makes the rule active. No
            // duplicate-name check happens here; ConfigureCyraRel does that before calling.
            firewallPolicy.Rules.Add(rule);
        }

        public static void RemoveRule(string ruleName)
        {
            // Scans every rule for a case-insensitive name match and then removes by the name that
            // was passed in.
            INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            INetFwRules rules = firewallPolicy.Rules;

            foreach (INetFwRule r in rules)
            {
                if (string.Equals(r.Name, ruleName, StringComparison.CurrentCultureIgnoreCase))
                    firewallPolicy.Rules.Remove(ruleName);
            }
        }

        /// <summary>
        /// Does a linear scan over all rules, returning true at the first case-insensitive match
        /// and false when none match or the collection is empty.
        /// </summary>
        public static bool CheckHasRule(string ruleName)
        {
            INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            INetFwRules rules = firewallPolicy.Rules;

            foreach (INetFwRule r in rules)
            {
                if (string.Equals(r.Name, ruleName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each Get* helper maps one enum value to its COM constant; values not listed throw
        /// InvalidOperationException, unlike the ArgumentException checks in AddRule.
        /// </summary>
        private static NET_FW_ACTION_ GetAction(FirewallRuleActions action)
        {
            switch (action)
            {
                case FirewallRuleActions.Allow:
                    return NET_FW_ACTION_.NET_FW_ACTION_ALLOW;

                case FirewallRuleActions.Block:
                    return NET_FW_ACTION_.NET_FW_ACTION_BLOCK;

                default:
                    throw new InvalidOperationException("Invalid action");
            }
        }

        private static NET_FW_RULE_DIRECTION_ GetDirection(FirewallRuleDirections direction)
        {
            switch (direction)
            {
                case FirewallRuleDirections.In:
                    return NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;

                case FirewallRuleDirections.Out:
                    return NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;

                default:
                    throw new InvalidOperationException("Invalid direction");
            }
        }

        private static NET_FW_IP_PROTOCOL_ GetProtocol(FirewallRuleProtocols protocol)
        {
            switch (protocol)
            {
                case FirewallRuleProtocols.Tcp:
                    return NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;

                case FirewallRuleProtocols.Udp:
                    return NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;

                case FirewallRuleProtocols.Any:
                    return NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;

                default:
                    throw new InvalidOperationException("Invalid protocol");
            }
        }

        /// <summary>
        /// The COM InterfaceTypes property takes text, so the enum becomes one of All, Domain,
        /// Private or Public.
        /// </summary>
        private static string GetInterfaceType(FirewallRuleInterfaceTypes interfaceType)
        {
            switch (interfaceType)
            {
                case FirewallRuleInterfaceTypes.All:
                    return "All";

                case FirewallRuleInterfaceTypes.Domain:
                    return "Domain";

                case FirewallRuleInterfaceTypes.Private:
                    return "Private";

                case FirewallRuleInterfaceTypes.Public:
                    return "Public";

                default:
                    throw new InvalidOperationException("Invalid interface type");
            }
        }
    }
}
