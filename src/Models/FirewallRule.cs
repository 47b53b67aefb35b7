using System;

namespace CyraRel.Models
{
    /// <summary>
    /// Configuração de um firewall que será adicionado na máquina.
    /// </summary>
    public class FirewallRule
    {
        /// <summary>
        /// Ação de uma regra de firewall
        /// </summary>
        public FirewallRuleActions Action { get; set; }

        /// <summary>
        /// Nome da regra do firewall a ser criado no painel avançado do firewall
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Descrição da regra do firewall
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Endereço completo do aplicativo ao qual a regra deve ser aplicada
        /// </summary>
        public string ApplicationPath { get; set; }

        /// <summary>
        /// Direção da aplicação da regra
        /// </summary>
        public FirewallRuleDirections Direction { get; set; }

        /// <summary>
        /// Protocolo da regra
        /// </summary>
        public FirewallRuleProtocols Protocol { get; set; }

        /// <summary>
        /// Tipo de interface de rede da regra
        /// </summary>
        public FirewallRuleInterfaceTypes InterfaceType { get; set; }

        /// <summary>
        /// Intervalo de portas locais. Ex: 80-90
        /// </summary>
        public string LocalPortsRange { get; set; }

        /// <summary>
        /// Intervalo de portas remotas. Ex: 80-90
        /// </summary>
        public string RemotePortsRange { get; set; }
    }
}
