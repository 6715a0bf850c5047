/*
 * Converts formatted scripts to and from a shape that Json.NET can serialize. The copying
 * constructors flatten a FormattedScript and its statements into DTOs. ToFormattedScript and
 * ToFormattedStatement rebuild the domain objects from the stored properties. The parameterless
 * constructors marked as JSON constructors let deserialization create empty instances and then set
 * properties.
 */
using DraraVia.Dto;
using Scripting.Formatting;
using System;
using System.Collections.Generic;

namespace DraraVia.Dto
{
    public class FormattedScriptDto
    {
        private FormattedScript formattedScript;

        [Newtonsoft.Json.JsonConstructor]
        public FormattedScriptDto()
        {

        }
        /// <summary>
        /// Builds one FormattedStatementDto for each statement, in the script's order.
        /// </summary>
        public FormattedScriptDto(FormattedScript formattedScript)
        {
            this.formattedScript = formattedScript;

            FormattedStatements = new List<FormattedStatementDto>();
            foreach (var current in formattedScript.FormattedStatements)
            {
                FormattedStatements.Add(new FormattedStatementDto(current));
            }
        }

        public List<FormattedStatementDto> FormattedStatements { get; set; }

        public FormattedScript ToFormattedScript() {
            FormattedScript result = new FormattedScript();
            // A null statement list, as left by the parameterless constructor, yields an empty
            // script instead of throwing.
            foreach (var current in FormattedStatements??new List<FormattedStatementDto>())
            {
                result.FormattedStatements.Add(current.ToFormattedStatement());
            }
            return result;
        }

    }

    public class FormattedStatementDto
    {
        /// <summary>
        /// Copies Text, ObjectType, Name and Description by value from the statement.
        /// </summary>
        public FormattedStatementDto(FormattedStatement current)
        {
            Text = current.Text;
            ObjectType = current.ObjectType;
            Name = current.Name;
            Description = current.Description;
        }

        [Newtonsoft.Json.JsonConstructor]
        public FormattedStatementDto()
        {
        }

        public string Text { get; set; }
        public Comparison.Comparers.Cluster.ComparisonObjectType ObjectType { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ScriptPlanning.StatementType Description { get; set; }

        /// <summary>
        /// Internal, so only this assembly rebuilds statements;
        /// FormattedScriptDto.ToFormattedScript calls it for each entry.
        /// </summary>
        internal FormattedStatement ToFormattedStatement()
        {
            return new FormattedStatement()
            {
                Text = Text,
                ObjectType = ObjectType,
                Name = Name,
                Description = Description
            };
        }
    }
}
