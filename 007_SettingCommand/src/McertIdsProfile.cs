/*
 * Profile that carries a device password and keeps its existing result detail when the base
 * notification returns false.
 */
namespace SettingCommand
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Umbrella.Common.Data.Result;
	using Umbrella.PF.BusinessLogic.Deploy.Mapply;

	internal class McertIdsProfile : McommonProfile
	{
		internal string Password
		{
			get; set;
		} = "";

		internal McertIdsProfile(string[] values = null)
			: base(values)
		{
		}

		public override bool OnNotify(
			CallbackResult result,
			bool isRecordedTime)
		{
			var currentResultDetail = this.ResultObject.ResultDetail;

			// The detail is saved before this call so it can be restored if the base call does not
			// handle the result.
			if (base.OnNotify(result, isRecordedTime))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(currentResultDetail))
			{
				this.ResultObject.ResultDetail = currentResultDetail;
			}

			return true;
		}
	}
}
