namespace Reveal.Sdk.Data
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// An interface to describe providing a data model for a data source item.
    /// </summary>
    public interface IRVDataModelProvider
    {
        /// <summary>
        /// Provides the measures component of the data model for a specified data source item.
        /// </summary>
        /// <param name="dataSourceItem">The data source item to collect the measures component of the data model for.</param>
        /// <param name="userContext">Provides some context of request initiation: user information, environment variables.</param>
        /// <returns>The measures component of the data model for the data source item.</returns>
        Task<List<RVDataModelMeasure>> GetMeasuresAsync(RVDataSourceItem dataSourceItem, IRequestContext userContext);

        /// <summary>
        /// Provides the calculated fields component of the data model for a specified data source item.
        /// </summary>
        /// <param name="dataSourceItem">The data source item to collect the calculated fields component of the data model for.</param>
        /// <param name="userContext">Provides some context of request initiation: user information, environment variables.</param>
        /// <returns>The calculated fields component of the data model for the data source item.</returns>
        Task<List<RVDataModelCalculatedField>> GetCalculatedFieldsAsync(RVDataSourceItem dataSourceItem, IRequestContext userContext);

        /// <summary>
        /// Provides a meaning of editing schema triggered by "Edit schema" button in Reveal UI Designer.
        /// </summary>
        /// <param name="dataSourceItem">The data source item to collect the schema for.</param>
        /// <param name="schema">The schema to modify.</param>
        /// <param name="requestContext">Provides some context of request initiation: user information, environment variables.</param>
        /// <returns>An updated schema.</returns>
        Task<List<RVDataModelField>> EditSchemaAsync(RVDataSourceItem dataSourceItem, List<RVDataModelField> schema, IRequestContext requestContext);
    }
}
