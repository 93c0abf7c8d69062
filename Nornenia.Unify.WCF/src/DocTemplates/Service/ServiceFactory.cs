using inPoint.Common.DocTemplates;
using Nornenia.Unify.WCF.DocTemplates.Service;
using Nornenia.WCF;


namespace Nornenia.Unify.WCF.DocTemplates.Service
{
	/// <summary>
	/// Creates fully configured <see cref="IService"/> objects.
	/// </summary>
	public class ServiceFactory
	{
		public ServiceFactory()
		{
		}


		// Properties.

		/// <summary>
		/// Backend used by this service object to interact with Nornenia.Unify.
		/// </summary>
		public IServiceBackend Backend { get; private set; }
		/// <summary>
		/// Replacer object responsible for the replacement of tokens.
		/// </summary>
		public IDocTemplateTokenizerReplacer TokenizerReplacer { get; private set; }
		/// <summary>
		/// Service object responsible for fetching templates from sources.
		/// </summary>
		public ITemplateFetcher Fetcher { get; private set; }
		/// <summary>
		/// Processor that processes and transforms input, producing output.
		/// </summary>
		public ITemplateProcessor Processor { get; private set; }
		public ITemplateProcessorOld Processor_Old { get; private set; }
		/// <summary>
		/// Factory used to create <see cref="IAutoIdGenerator"/>s.
		/// </summary>
		public IAutoIdGeneratorFactory AutoIdGeneratorFactory { get; private set; }


		// Methods.

		/// <summary>
		/// Creates a fully configured service object.
		/// This method also sets the relative public properties.
		/// </summary>
		public IService Create(UnifyWcf unifyWcf, NorneniaWCF norneniaWcf)
		{
			// Backend is built first because every later collaborator below takes it, or its cast,
			// as a dependency.
			this.Backend = new ServiceBackend(unifyWcf, norneniaWcf);
			// The cast only succeeds because ServiceBackend also implements
			// IDocTemplateTokenizerReplacerBackend; a different IServiceBackend here would throw
			// InvalidCastException.
			this.TokenizerReplacer = new DocTemplateTokenizerReplacer((IDocTemplateTokenizerReplacerBackend)this.Backend);
			// The second fetcher argument is passed as null; only the backend is supplied.
			this.Fetcher = new TemplateFetcher(this.Backend, null);
			this.Processor = new TemplateProcessor(new ScribanContextBuilder());
			// The old processor shares the same backend and replacer instances as the service, so
			// all three see the same state.
			this.Processor_Old = new TemplateProcessorOld(this.Backend, this.TokenizerReplacer);
			this.AutoIdGeneratorFactory = new AutoIdGeneratorFactory(unifyWcf);
			// Each call replaces every public property, so they describe only the most recent
			// Create.
			return new Service(this.Backend, this.Fetcher, this.Processor, this.Processor_Old, this.TokenizerReplacer, this.AutoIdGeneratorFactory);
		}
	}
}
