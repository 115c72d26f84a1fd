// Stand-in for the modeling application's domain framework (Syrofen.Domain): the base numerical
// engine that the host creates for a domain data set. Only the members that the domain layer calls.
namespace Syrofen.Domain
{
	public interface INumericalEngine
	{
		IDomainDataSet DomainDataSet { get; }

		IResultDataConnection ResultDataConnection { get; }

		void Run(int resultConnectionID);
	}

	public abstract class NumericalEngineBase : INumericalEngine
	{
		#region Members

		private readonly IDomainDataSet m_domainDataSet;
		private IResultDataConnection m_resultDataConnection;

		#endregion

		protected NumericalEngineBase(IDomainDataSet domainDataSet, string numericalEngineTypeName)
		{
			this.m_domainDataSet = domainDataSet;
		}

		public IDomainDataSet DomainDataSet
		{
			get { return this.m_domainDataSet; }
		}

		/// <summary>
		/// Made on first use through NewResultDataConnection and kept, so every caller shares
		/// one connection and its open readers.
		/// </summary>
		public IResultDataConnection ResultDataConnection
		{
			get
			{
				if (null == this.m_resultDataConnection)
				{
					this.m_resultDataConnection = this.NewResultDataConnection();
				}
				return this.m_resultDataConnection;
			}
		}

		protected abstract IResultDataConnection NewResultDataConnection();

		public abstract void Run(int resultConnectionID);
	}
}
