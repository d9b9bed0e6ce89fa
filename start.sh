#!/usr/bin/env bash
# Starts the example site the way a site owner runs it: builds, puts the assembly into the site's bin/
# and CKEditor into its ckeditor/ folder, starts the SQL Server stand-in (its port is the one in the
# site's CmsDb connection string), fastcgi-mono-server4 and nginx on 127.0.0.1, and prints the admin url.
# Settings: SITE (the site folder, default example/), WEB_PORT (default 8080), FCGI_PORT (default 9000).
# Data, logs and process ids go to the site's App_Data/. stop.sh ends what this started.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
SITE=$(cd "${SITE:-$root/example}" && pwd)
WEB_PORT=${WEB_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=$(grep -o 'localhost,[0-9]*' "$SITE/web.config" | cut -d, -f2)
run=$SITE/App_Data
mkdir -p "$run/tmp" "$SITE/bin"

dotnet build "$root/TorneVex.SimpleCms.csproj" -c Release -nologo -v q
dotnet build "$root/stubs/SqlServer" -c Release -o "$root/stubs/SqlServer/bin" -nologo -v q
cp "$root"/bin/Release/net48/*.dll "$SITE/bin/"
[ -f "$root/.cache/node_modules/ckeditor4/ckeditor.js" ] || npm install --prefix "$root/.cache" --no-save --no-audit --no-fund ckeditor4@4.22.1
ln -sfn "$root/.cache/node_modules/ckeditor4" "$SITE/ckeditor"

dotnet "$root/stubs/SqlServer/bin/SqlServer.dll" "$SQL_PORT" "$run/cms.db" > "$run/sqlserver.log" 2>&1 &
echo $! > "$run/pids"
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$run/fastcgi.log" 2>&1 &
echo $! >> "$run/pids"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid nginx.pid;
error_log nginx-error.log;
events {}
http {
	access_log off;
	client_max_body_size 10m;
	client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;
	server {
		listen 127.0.0.1:$WEB_PORT;
		root $SITE;
		# as IIS does, bin/ and App_Data/ are never served
		location ~ ^/(bin|App_Data)/ { return 404; }
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
		}
	}
}
CONF
nginx -c "$run/nginx.conf" -p "$run" > "$run/nginx.log" 2>&1 &
echo $! >> "$run/pids"

# ready when Mono answers through nginx (no answer: 000, Mono not up yet: 502)
for i in $(seq 60); do
	case $(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$WEB_PORT/") in 000|502) sleep 1;; *) break;; esac
done
echo "Admin page: http://127.0.0.1:$WEB_PORT/admin.cmsx"
