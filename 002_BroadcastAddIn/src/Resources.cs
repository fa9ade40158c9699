/*
 * Declares public string constants, mostly in Portuguese, that hold display names, help
 * descriptions and category labels for a set of functions and their arguments, plus a few
 * error-message texts. Most function or argument entries come as a Name/Description pair.
 * Multi-line descriptions are built by joining literals with "\n", and the short and long
 * description variants differ in which options they list. Nothing here runs at startup or shares
 * state; every member is a compile-time constant.
 */
using Broadcast.AddIn.Integration;
using ExcelDna.Integration;
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace Broadcast.AddIn
{
	/// <summary>
	/// Because every member is const, C# copies each value into any assembly that reads it at
	/// compile time, so editing a text here reaches another assembly only after that assembly is
	/// rebuilt.
	/// </summary>
	public static class ResourcesConstants
	{
		public const string BroadcastCategory = "Broadcast+";
		/// <summary>
		/// Differs from BroadcastCategory only by the trailing word, so anything that groups by
		/// exact category text keeps the two apart.
		/// </summary>
		public const string ContributorCategory = "Broadcast+ Contribuidores";

		/// <summary>
		/// Cotação 
		/// </summary>
		public const string BcDescription = "Broadcast Tempo Real" + "\n" +
										 "Cotação em tempo real do ativo solicitado.";

		/// <summary>
		/// Joining string literals with + is folded at compile time, so the result is still a valid
		/// constant; the "\n" puts the title on its own line above the explanation.
		/// </summary>
		public const string BchDescription = "Broadcast Dados Históricos" + "\n" +
										  "Dados históricos do ativo solicitado numa determinada data.";

		public const string BcsDescription = "Broadcast Dados" + "\n" +
										  "Dados do ativo solicitado de acordo com o tipo da consulta.";


		public const string BcIntervalName = "BCINTERVAL";
		/// <summary>
		/// The text documents three cases: 0 for real time, -1 for manual refresh, and any positive
		/// x as a refresh every x milliseconds. For example, 500 would mean every 500 ms.
		/// </summary>
		public const string BcIntervalDescription = "Broadcast Intervalo" + "\n" +
											 "Define o Intervalo de recebimento do sinal Broadcast." + "\n" +
											 "BcInterval = 0 : Sinal em Tempo Real;" + "\n" +
											 "BcInterval = -1 : Atualização Manual;" + "\n" +
											 "BcInterval = x onde x > 0 : Sinal atualizado na frequência de x milisegundos.";

		public const string MilisecondsName = "Milisegundos";
		public const string MilisecondsDescription = "Período de atualização medido em milisegundos";

		public const string SymbolName = "Ativo";
		public const string SymbolDescription = "Nome do Ativo. Exemplo: \"PETR4\"";

		public const string FieldName = "Campo";
		/// <summary>
		/// Holds the same text as FieldName but is a separate constant, so either can be changed
		/// without affecting the other.
		/// </summary>
		public const string BcFieldsName = "Campo";
		/// <summary>
		/// Unlike BcFieldsName, this name says a list is accepted. BchFieldsDescription gives
		/// "ULT;MAX;MIN" as an example, with fields separated by semicolons.
		/// </summary>
		public const string BchFieldsName = "Campo ou lista de campos";

		public const string BcFieldsDescription = "Nome do campo. Exemplo: \"ULT\"";

		public const string BchFieldsDescription = "Nome do campo ou lista de campos." + "\n" +
												 "Exemplo: \"ULT\" ou \"ULT;MAX;MIN\"" + "\n" +
												 "O campo ou a lista de campos podem ser um range de células.";


		public const string InitialDateName = "Data Inicial";
		/// <summary>
		/// FinalDateDescription repeats this text word for word. Both ask for dd/mm/aaaa inside
		/// double quotes, written here as escaped \" characters.
		/// </summary>
		public const string InitialDateDescription = "Data da cotação do ativo em questão no formato \"dia/mês/ano\" (dd/mm/aaaa)." + "\n" +
												   "Exemplo: \"30/10/2016\"." + "\n" +
												   "Atenção: insira a data com aspas duplas.";

		public const string FinalDateName = "Data Final";
		public const string FinalDateDescription = "Data da cotação do ativo em questão no formato \"dia/mês/ano\" (dd/mm/aaaa)." + "\n" +
												 "Exemplo: \"30/10/2016\"." + "\n" +
												 "Atenção: insira a data com aspas duplas.";

		public const string SearchTypeName = "Tipo da Consulta";
		/// <summary>
		/// The documented form is the query type, then "=", then a semicolon-separated list of
		/// columns to keep, as in "EVENTOS=DRF;EVENTO;VALOR".
		/// </summary>
		public const string SearchTypeDescription = "EVENTOS : Eventos Corporativos do Ativo." + "\n" +
												  "Opção filtragem das colunas da resposta.\n" +
												  "Exemplo: \"EVENTOS=DRF;EVENTO;VALOR\"";

		public const string ArgsName = "Parâmetros Opcionais";

		public const string BchArgsDescription = "PERIODO=I : Intradiário (Entre 1 e 240 minutos)- Ex: PERIODO=I15; " +
												 "PERIODO=D : Diário (Padrão); " +
												 "PERIODO=S : Semanal; " +
												 "PERIODO=M : Mensal;\n" +
												 "NOMINAL=S : Série Nominal; " +
												 "NOMINAL=N : Série Ajustada (Padrão);\n" +
												 "Ordenação pelo campo: ASC=CAMPO : crescente; DESC=CAMPO : decrescente";

		/// <summary>
		/// The long form puts one option per line and adds TITULO=S and LINHAS=X, which the short
		/// form does not list.
		/// </summary>
		public const string BchArgsLongDescription = "PERIODO=I : Intradiário (Entre 1 e 240 minutos)- Ex: PERIODO=I15;\n" +
											 "PERIODO=D : Diário (Padrão);\n" +
											 "PERIODO=S : Semanal;\n" +
											"PERIODO=M : Mensal;\n" +
											"NOMINAL=S : Série Nominal;\n" +
											"NOMINAL=N : Série Ajustada (Padrão);\n" +
											"ASC=CAMPO : ordenação crescente pelo CAMPO;\n" +
											"DESC=CAMPO : ordenação descrescente pelo CAMPO;\n" +
											"TITULO=S : Exibe título dos campos;\n" +
											"LINHAS=X : restringe a resposta em X linhas;";

		public const string BcsArgsDescription = "Ordenação pelo campo: ASC=CAMPO : crescente; DESC=CAMPO : decrescente;\n" +
												 "TITULO=S : Exibe título dos campos;\nLINHAS=X : restringe a resposta em X linhas;";

		/// <summary>
		/// Goes beyond BcsArgsDescription by adding the CAMPO=FILTRO form. A second value after ";"
		/// turns the filter into a range, as in the DRF=21/10/2017;30/10/2017 example.
		/// </summary>
		public const string BcsArgsLongDescription = "ASC=CAMPO : ordenação crescente pelo CAMPO;\n" +
											 "DESC=CAMPO : ordenação descrescente pelo CAMPO;\n" +
											 "TITULO=S : Exibe título dos campos;\n" +
											 "LINHAS=X : restringe a resposta em X linhas;\n" +
											 "CAMPO=FILTRO : CAMPO resposta e FILTRO restrição resposta. Exemplo: \"DRF=21/10/2017\";\n" +
											 "CAMPO=FILTRO1;FILTRO2 : CAMPO resposta e FILTRO1;FILTRO2 restringir acordo com range. Exemplo: \"DRF=21/10/2017;30/10/2017\";";


		public const string BcDiagName = "BCDIAG";
		public const string BcDiagDescription = "Broadcast Diagnóstico" + "\n" +
											 "Função que diagnostica possíveis problemas no AddIn de Excel Broadcast+.";

		/// <summary>
		/// A third category label, kept apart from the two Broadcast categories above.
		/// </summary>
		public const string BcDiagCategory = "Informações";

		public const string LogLevelName = "Nível do Log";
		/// <summary>
		/// Lists levels 0 to 4, each capturing more than the one before, from off up to verbose
		/// traffic logging.
		/// </summary>
		public const string LogLevelDescription = "Nível de captura do Log." + "\n" +
												 "Nível = 0 : Log Desligado; " +
												 "Nível = 1 : Captura de Erros; " +
												 "Nível = 2 : Captura de Alertas; " +
												 "Nível = 3 : Captura de informações do sistema; " +
												 "Nível = 4 : Captura do tráfego de dados e informações de funções do sistema (Verbose).";

		public const string LogTypeName = "Tipo do Log";
		/// <summary>
		/// Type 2 combines the destinations of types 0 and 1, and type 0 is marked as the default.
		/// </summary>
		public const string LogTypeDescription = "Tipo = 0 : Log na Janela de Diagnóstico (Padrão);\n" +
												"Tipo = 1 : Log no Arquivo;\n" +
												"Tipo = 2 : Log no arquivo e na janela de Diagnóstico.";

		public const string BcStartName = "BCSTART";
		public const string BcStartDescription = "Broadcast Inicializador Contribuição" + "\n" +
											 "Permite inicializar a contribuição";

		public const string BcStopName = "BCSTOP";
		public const string BcStopDescription = "Broadcast Encerra Contribuição" + "\n" +
											 "Permite parar a contribuição";

		public const string BcStatusName = "BCSTATUS";
		public const string BcStatusDescription = "Broadcast Status de Contribuição" + "\n" +
											  "Exibe a Situação(Status) da Contribuição.";

		public const string BcMonitorName = "BCMONITOR";
		public const string BcMonitorDescription = "Broadcast Monitor de Contribuição" + "\n" +
						   "Função que permite o envio de contribuição.";

		/// <summary>
		/// Same text as SymbolName but declared separately for the contribution functions.
		/// </summary>
		public const string SymbolContributorName = "Ativo";
		public const string SymbolContributorDescription = "Ativo de Contribuição";

		public const string FieldsContributorName = "Campo(s)";
		public const string FieldsContributorDescription = "Campo ou Lista de Campos para contribuição." + "\n" +
															"Os campos podem ser um range de células.";

		public const string ValuesContributorName = "Valor(es)";
		public const string ValuesContributorDescription = "Valor ou Lista de valores de campos referenciados de um range de células.";

		/// <summary>
		/// Cotação em TR
		/// </summary>
		public const string BcServerDescription = "Broadcast Serviço Tempo Real" + "\n" +
												 "Serviço de Cotação em Tempo Real.";

		public const string PortName = "Porta";
		public const string ServiceName = "Serviço";
		public const string TopicName = "Tópico";
		public const string ItemName = "Item";
		public const string SubItemName = "SubItem";

		public const string PortDescription = "Porta de Comunicação";
		/// <summary>
		/// These examples quote values with single quotes, while the other descriptions use escaped
		/// double quotes.
		/// </summary>
		public const string ServiceDescription = "Serviço no qual deseja, se conectar em geral 'BC'";
		public const string TopicDescription = "Tópico na qual deseja se conectar";
		public const string ItemDescription = "Item a ser consultado, em geral é o nome do ativo. Ex.: 'PETR4'";
		public const string SubItemDescription = "SubItem a ser consultado, em geral é o nome do campo. Ex.: 'ULT'";

		/// <summary>
		/// Cotação Random
		/// </summary>
		public const string BcRandName = "BCRAND";
		public const string BcRandDescription = "Função que Simula uma Cotação Randômica";

		/// <summary>
		/// This message and the three below all start with "Erro:" and come in pairs: one for a
		/// value the user left blank and one for a value that was not found.
		/// </summary>
		public const string DecimalSeparatorEmpty = "Erro: Separador Decimal do usuário em branco.";
		public const string DecimalSeparatorNotFound = "Erro: Separador Decimal não encontrado.";

		public const string SuffixEmpty = "Erro: Sufixo do usuário em branco.";
		public const string SuffixNotFound = "Erro: Sufixo do usuário não encontrado.";

		/// <summary>
		/// Tratamento de Erros
		/// </summary>
		public const string MarketMakerNotFound = "Requisição MARKET_MAKER não encontrada.";

	}
}
