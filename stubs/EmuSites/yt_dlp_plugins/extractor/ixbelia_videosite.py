# Stand-in for the video site (YouTube) as yt-dlp reaches it: when IXBELIA_VIDEO_SITE names the video
# routes of the local sites stand-in (stubs/EmuSites, e.g. http://127.0.0.1:PORT/video), yt-dlp's
# "ytsearch" searches and YouTube's watch pages are answered from there; otherwise yt-dlp goes on as
# it would. yt-dlp finds this plugin when stubs/EmuSites (or its build output) is on PYTHONPATH.
import os
import urllib.parse

from yt_dlp.extractor.youtube import YoutubeIE, YoutubeSearchIE

SITE = os.environ.get('IXBELIA_VIDEO_SITE')


class IxbeliaVideoSiteIE(YoutubeIE, plugin_name='ixbelia'):
    def _real_extract(self, url):
        if not SITE:
            return super()._real_extract(url)
        video_id = self._match_id(url)
        return self._download_json(SITE + '/video/' + video_id, video_id)


class IxbeliaVideoSearchIE(YoutubeSearchIE, plugin_name='ixbelia'):
    def _search_results(self, query):
        if not SITE:
            yield from super()._search_results(query)
            return
        for video in self._download_json(SITE + '/search?' + urllib.parse.urlencode({'q': query}), query):
            yield self.url_result('https://www.youtube.com/watch?v=' + video['id'], 'Youtube', video['id'], video['title'],
                                  duration=video.get('duration'), channel=video.get('channel'))
