namespace Terraria
{
	// The client's side of the new-projectile hook: shots the item editor's preview fires are collected.
	public partial class Projectile
	{
		static partial void OnNewProjectile(int index)
		{
			if (IxbeLia.Items.ShotPreview.Busy)
				IxbeLia.Items.ShotPreview.Made(index);
		}
	}
}
